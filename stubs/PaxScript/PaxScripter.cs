// Stand-in for PaxScript.Net.PaxScripter, the script engine of paxScript.NET, which no registry serves:
// only the members that ValraVo.Scripts calls. Compiling and running are handed to
// Microsoft.CodeAnalysis.CSharp.Scripting (the code is compiled as one C# script).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;

namespace PaxScript.Net
{
    /// <summary>
    /// Compiles the code of its modules as one C# script, reports compile errors through
    /// OnChangeState and Error_List, runs it, and invokes its methods by "Class.Method" names.
    /// A registered type can be named by its simple name where the code names nothing else so; a
    /// registered instance is a static member of the script under its name.
    /// </summary>
    public class PaxScripter
    {
        static readonly Dictionary<Assembly, MetadataReference> sReferences = new Dictionary<Assembly, MetadataReference>();

        List<string> mModuleNames = new List<string>();
        Dictionary<string, StringBuilder> mModules = new Dictionary<string, StringBuilder>();
        Dictionary<string, Type> mTypes = new Dictionary<string, Type>();
        List<KeyValuePair<string, object>> mInstances = new List<KeyValuePair<string, object>>();
        HashSet<Assembly> mAssemblies = new HashSet<Assembly>();

        Script<object> mScript;
        ScriptRunner<object> mRunner;
        Type[] mScriptTypes;

        public event ChangeStateHandler OnChangeState;
        public event RunningHandler OnRunning;
        public event PaxExceptionHandler OnPaxException;

        public ScripterState State { get; private set; }

        /// <summary>
        /// Compiles without optimizations when set.
        /// </summary>
        public bool DebugMode { get; set; }

        public List<ScriptError> Error_List { get; private set; }

        public bool HasErrors { get { return Error_List.Count > 0; } }

        public PaxScripter()
        {
            Error_List = new List<ScriptError>();
            AddAssembly(typeof(object).Assembly);
        }

        /// <summary>
        /// The first type registered under a simple name keeps it.
        /// </summary>
        public void RegisterType(Type type)
        {
            AddAssembly(type.Assembly);
            if (type.IsVisible && !type.IsGenericType && !mTypes.ContainsKey(type.Name))
            {
                mTypes.Add(type.Name, type);
            }
        }

        public void RegisterAssembly(Assembly assembly)
        {
            AddAssembly(assembly);
        }

        public void RegisterInstance(string name, object instance)
        {
            mInstances.RemoveAll(pair => pair.Key == name);
            mInstances.Add(new KeyValuePair<string, object>(name, instance));
            if (instance != null)
            {
                AddAssembly(instance.GetType().Assembly);
            }
        }

        public void AddModule(string name)
        {
            if (!mModules.ContainsKey(name))
            {
                mModuleNames.Add(name);
                mModules.Add(name, new StringBuilder());
            }
            SetState(ScripterState.Init);
        }

        public void AddCode(string moduleName, string code)
        {
            mModules[moduleName].Append(code);
            SetState(ScripterState.ReadyToCompile);
        }

        /// <summary>
        /// Ends in ReadyToLink, or in Error with Error_List filled.
        /// </summary>
        public void Compile()
        {
            SetState(ScripterState.Compiling);
            DropCompiled();

            ScriptOptions options = ScriptOptions.Default
                .AddReferences(mAssemblies.Select(GetReference))
                .WithOptimizationLevel(DebugMode ? OptimizationLevel.Debug : OptimizationLevel.Release);

            // Registered types are aliased only where the code leaves their name unresolved.
            List<Type> aliases = new List<Type>();
            IEnumerable<Diagnostic> diagnostics;
            while (true)
            {
                mScript = CSharpScript.Create(BuildCode(aliases), options);
                diagnostics = mScript.Compile();

                List<Type> missing = diagnostics
                    .Where(d => (d.Id == "CS0246" || d.Id == "CS0103") && d.Location.IsInSource)
                    .Select(d => d.Location.SourceTree.GetText().ToString(d.Location.SourceSpan))
                    .Where(name => mTypes.ContainsKey(name))
                    .Select(name => mTypes[name])
                    .Where(type => !aliases.Contains(type))
                    .Distinct().ToList();

                if (missing.Count == 0)
                {
                    break;
                }
                aliases.AddRange(missing);
            }

            foreach (Diagnostic diagnostic in diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error))
            {
                Error_List.Add(new ScriptError(diagnostic.Location.GetLineSpan().StartLinePosition.Line, diagnostic.GetMessage()));
            }

            if (HasErrors)
            {
                mScript = null;
            }
            SetState(HasErrors ? ScripterState.Error : ScripterState.ReadyToLink);
        }

        /// <summary>
        /// Emits and loads the compiled script and hands the registered instances to it. Does nothing
        /// unless Compile succeeded.
        /// </summary>
        public void Link()
        {
            if (State != ScripterState.ReadyToLink)
            {
                return;
            }
            SetState(ScripterState.Linking);

            mRunner = mScript.CreateDelegate();

            string assemblyName = mScript.GetCompilation().AssemblyName;
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == assemblyName);
            mScriptTypes = assembly.GetTypes();

            // The instance fields are members of the submission class, the one top-level class of
            // the script that holds them.
            foreach (KeyValuePair<string, object> instance in mInstances)
            {
                FieldInfo field = mScriptTypes
                    .Where(type => type.DeclaringType == null)
                    .Select(type => type.GetField(instance.Key, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    .First(f => f != null);
                field.SetValue(null, instance.Value);
            }

            SetState(ScripterState.ReadyToRun);
        }

        /// <summary>
        /// Runs the statements of the script to their end. An exception of the script is reported
        /// through OnPaxException and ends the run.
        /// </summary>
        public void Run(RunMode runMode)
        {
            if (mRunner == null)
            {
                throw new InvalidOperationException(HasErrors ? "The script has errors and was not run." : "The script is not compiled and linked.");
            }

            SetState(ScripterState.Running);
            if (OnRunning != null)
            {
                OnRunning(this);
            }

            try
            {
                mRunner().GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                RaisePaxException(e);
            }

            if (State == ScripterState.Running)
            {
                SetState(ScripterState.Terminated);
            }
        }

        /// <summary>
        /// Calls the method named "Class.Method" (or "Method" of the target's class) with the
        /// arguments; an instance method runs on target. Failures are reported through
        /// OnPaxException and give null.
        /// </summary>
        public object Invoke(RunMode runMode, object target, string name, params object[] arguments)
        {
            arguments = arguments ?? new object[0];
            try
            {
                if (mScriptTypes == null)
                {
                    throw new InvalidOperationException("The script is not compiled and linked.");
                }

                int dot = name.LastIndexOf('.');
                string typeName = name.Substring(0, Math.Max(dot, 0));
                string methodName = name.Substring(dot + 1);
                typeName = typeName.Substring(typeName.LastIndexOf('.') + 1);

                Type type = typeName.Length == 0 && target != null ? target.GetType() : mScriptTypes.FirstOrDefault(t => t.Name == typeName);
                MethodInfo method = type == null ? null : type
                    .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)
                    .FirstOrDefault(m => m.Name == methodName && Fits(m.GetParameters(), arguments));

                if (method == null)
                {
                    throw new MissingMethodException("The script has no method " + name + " taking " + arguments.Length + " argument(s).");
                }

                return method.Invoke(method.IsStatic ? null : target, arguments);
            }
            catch (Exception e)
            {
                RaisePaxException(e);
                return null;
            }
        }

        /// <summary>
        /// Ends a run. Script code already executing is not interrupted (compiled code cannot be
        /// aborted); its end no longer counts.
        /// </summary>
        public void Terminate()
        {
            if (State == ScripterState.Running)
            {
                SetState(ScripterState.Terminated);
            }
        }

        /// <summary>
        /// Back to the state of a new engine: no modules, registrations, compiled script or errors.
        /// </summary>
        public void Reset()
        {
            mModuleNames.Clear();
            mModules.Clear();
            mTypes.Clear();
            mInstances.Clear();
            mAssemblies.Clear();
            AddAssembly(typeof(object).Assembly);
            DropCompiled();
            SetState(ScripterState.None);
        }

        /// <summary>
        /// Drops the compiled script and its errors; modules and registrations stay.
        /// </summary>
        public void ResetCompileStage()
        {
            DropCompiled();
            SetState(mModules.Count > 0 ? ScripterState.ReadyToCompile : ScripterState.None);
        }

        public void DiscardError()
        {
            Error_List.Clear();
        }

        /// <summary>
        /// Script objects are host objects here.
        /// </summary>
        public object HostObjectToScriptObject(object value)
        {
            return value;
        }

        public object ScriptObjectToHostObject(object value)
        {
            return value;
        }

        void DropCompiled()
        {
            mScript = null;
            mRunner = null;
            mScriptTypes = null;
            Error_List.Clear();
        }

        void SetState(ScripterState state)
        {
            State = state;
            if (OnChangeState != null)
            {
                OnChangeState(this, new ChangeStateEventArgs(state));
            }
        }

        void RaisePaxException(Exception e)
        {
            if (OnPaxException != null)
            {
                OnPaxException(this, e);
            }
        }

        /// <summary>
        /// Aliases stay on the first line so that the lines of the added code keep their numbers;
        /// the instance fields follow the code.
        /// </summary>
        string BuildCode(List<Type> aliases)
        {
            StringBuilder code = new StringBuilder();
            foreach (Type type in aliases)
            {
                code.Append("using ").Append(type.Name).Append(" = ").Append(TypeName(type)).Append("; ");
            }
            foreach (string module in mModuleNames)
            {
                code.Append(mModules[module]);
            }
            code.Append("\r\n");
            foreach (KeyValuePair<string, object> instance in mInstances)
            {
                code.Append("static ").Append(TypeName(VisibleType(instance.Value))).Append(' ').Append(instance.Key).Append(";\r\n");
            }
            return code.ToString();
        }

        static string TypeName(Type type)
        {
            return "global::" + type.FullName.Replace('+', '.');
        }

        /// <summary>
        /// The instance's own class or the nearest visible base class, else its first visible
        /// interface, else object.
        /// </summary>
        static Type VisibleType(object instance)
        {
            if (instance == null)
            {
                return typeof(object);
            }
            Type type = instance.GetType();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t.IsVisible && !t.IsGenericType)
                {
                    return t;
                }
            }
            return type.GetInterfaces().FirstOrDefault(i => i.IsVisible && !i.IsGenericType) ?? typeof(object);
        }

        static bool Fits(ParameterInfo[] parameters, object[] arguments)
        {
            if (parameters.Length != arguments.Length)
            {
                return false;
            }
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                if (arguments[i] == null ? type.IsValueType && Nullable.GetUnderlyingType(type) == null : !type.IsInstanceOfType(arguments[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The assembly and, as the compiler needs them too, the assemblies it references.
        /// </summary>
        void AddAssembly(Assembly assembly)
        {
            if (assembly.IsDynamic || string.IsNullOrEmpty(assembly.Location) || !mAssemblies.Add(assembly))
            {
                return;
            }
            foreach (AssemblyName name in assembly.GetReferencedAssemblies())
            {
                Assembly reference;
                try
                {
                    reference = Assembly.Load(name);
                }
                catch (Exception)
                {
                    continue;
                }
                AddAssembly(reference);
            }
        }

        static MetadataReference GetReference(Assembly assembly)
        {
            lock (sReferences)
            {
                MetadataReference reference;
                if (!sReferences.TryGetValue(assembly, out reference))
                {
                    reference = MetadataReference.CreateFromFile(assembly.Location);
                    sReferences.Add(assembly, reference);
                }
                return reference;
            }
        }
    }
}
