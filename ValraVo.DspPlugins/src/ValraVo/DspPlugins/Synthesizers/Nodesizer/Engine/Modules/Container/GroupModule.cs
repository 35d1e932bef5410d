/*
 * Builds a container module whose outside face is made from its children. Each query walks the
 * child tree recursively and collects every input, output and parameter that is not flagged
 * InternallyVisible; inputs and outputs must also not be wired inside the group it started from.
 * Adding or removing a child keeps three things in step: the private child list, the child's
 * ParentModule and the ModuleManager registration. AddSubModule and RemoveSubModule do all three,
 * while IncludeSubModule and ExcludeSubModule do only the first two. The ParentModule link set
 * here is what the queries later test to tell a nested group from a top-level one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SharpDepend.Storage;
using SoundEngine3;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container
{
    /// <summary>
    /// Container that owns child modules and exposes their unconnected inputs, outputs and
    /// parameters as if they were its own.
    /// </summary>
    [ModuleDisplay( "Group" )]
    public class GroupModule : BaseModule, IModuleContainer
    {
        /// <summary>
        /// The check is on the runtime type, so any subclass of GroupModule also takes the group
        /// path.
        /// </summary>
        public static IList<ParameterProperties> GetVisibleProperties( BaseModule module )
        {
            // For non-group modules, the module's own parameters are returned. Groups return only
            // the parameters their children expose.
            IList<ParameterProperties> propetries = module.Parameters;
            if( module is GroupModule )
            {
                propetries = ( module as GroupModule ).GetVisibleParameters();
            }
            return propetries;
        }

        /// <summary>
        /// Children in insertion order, which is also the order every query walks them.
        /// </summary>
        List<BaseModule> mSubModules = new List<BaseModule>();
        /// <summary>
        /// This is a read-only wrapper over mSubModules, so later additions and removals on the
        /// list show through it, while callers cannot change it directly.
        /// </summary>
        public ReadOnlyCollection<BaseModule> SubModules { get; private set; }

        public GroupModule( ModuleManager manager )
            : base( manager )
        {
            // Both constructors must create this wrapper, because the connection checks walk
            // SubModules and would hit null without it.
            SubModules = new ReadOnlyCollection<BaseModule>( mSubModules );
        }

        protected GroupModule( SoundEngineContext soundEngine )
            : base( soundEngine, null )
        {
            SubModules = new ReadOnlyCollection<BaseModule>( mSubModules );
        }

        /// <summary>
        /// The group computes no signal of its own here.
        /// </summary>
        public override void Process()
        {
        }

        public void AddSubModule( BaseModule module )
        {
            // The child is recorded before registering with the manager. IncludeSubModule throws
            // on duplicates before the manager is touched.
            IncludeSubModule( module );
            Manager.AddModule( module );
        }

        public void IncludeSubModule( BaseModule module )
        {
            // Membership uses List.Contains, so adding the same instance twice is rejected.
            if( mSubModules.Contains( module ) )
                throw new Exception( "Module already exist." );
            mSubModules.Add( module );
            // The visibility queries test ParentModule to decide whether a group is nested inside
            // another.
            module.ParentModule = this;
        }

        public void RemoveSubModule( BaseModule module )
        {
            // This is the reverse order of AddSubModule. If the module is not a child, the manager
            // removal has already happened before ExcludeSubModule throws.
            Manager.RemoveModule( module );
            ExcludeSubModule( module );
        }

        public void ExcludeSubModule( BaseModule module )
        {
            if( !mSubModules.Contains( module ) )
                throw new Exception( "Module do not exist. Can not remove." );
            mSubModules.Remove( module );
            // If the removed module is a group, its own queries treat it as top-level again once
            // the parent is cleared.
            module.ParentModule = null;
        }

        public List<ModuleInput> GetVisibleInputs()
        {
            // Passing this makes the calling group the fixed reference point for the whole walk.
            return _GetNonConnectedInputs( this );
        }

        public void GetVisibleInputs( List<ModuleInput> inputs )
        {
            // Results are appended to the caller's list, and inputs already in it are skipped
            // rather than added twice.
            _GetNonConnectedInputs( this, inputs );
        }

        public List<ModuleOutput> GetVisibleOutputs()
        {
            return _GetNonConnectedOutputs( this );
        }

        public void GetVisibleOutputs( List<ModuleOutput> outputs )
        {
            _GetNonConnectedOutputs( this, outputs );
        }

        public List<ParameterProperties> GetVisibleParameters()
        {
            return _GetVisibleParameters( this );
        }

        /// <summary>
        /// relatedFrom is the outermost group that the query started from. It stays fixed through
        /// the recursion so connection checks use the top group's own tree.
        /// </summary>
        List<ModuleInput> _GetNonConnectedInputs( GroupModule relatedFrom )
        {
            var result = new List<ModuleInput>();
            _GetNonConnectedInputs( relatedFrom, result );
            return result;
        }

        private void _GetNonConnectedInputs( GroupModule relatedFrom, List<ModuleInput> inputs )
        {
            // A nested group's exposed inputs are added where that group sits in the child order.
            foreach( var module in mSubModules )
            {
                if( module is GroupModule )
                    ( module as GroupModule )._GetNonConnectedInputs( relatedFrom, inputs );
                // For a nested group this call returns a freshly computed list that repeats what
                // the recursive call above just added. The Contains check below drops those
                // repeats.
                foreach( var input in GetInputsFromModule( module, relatedFrom ) )
                {
                    // An InternallyVisible input is never exposed, whether it is connected or not.
                    if( input.InternallyVisible )
                        continue;

                    if( inputs.Contains( input ) )
                        continue;

                    if( !input.IsConnected )
                    {
                        inputs.Add( input );
                    }
                    else
                    {
                        // A connected input is still exposed on a nested group when its source
                        // lies outside the group. At the top level, connected inputs are never
                        // exposed.
                        if( relatedFrom.ParentModule != null )
                            if( !InputConnectedToAnyInner( input, relatedFrom.SubModules ) )
                                inputs.Add( input );
                    }
                }
            }
        }

        private List<ModuleOutput> _GetNonConnectedOutputs( GroupModule relatedFrom )
        {
            var result = new List<ModuleOutput>();
            _GetNonConnectedOutputs( relatedFrom, result );
            return result;
        }

        private void _GetNonConnectedOutputs( GroupModule relatedFrom, List<ModuleOutput> outputs )
        {
            foreach( var module in mSubModules )
            {
                if( module is GroupModule )
                    ( module as GroupModule )._GetNonConnectedOutputs( relatedFrom, outputs );
                // This walk matches the one for inputs. Only the inner-connection test differs.
                foreach( var output in GetOutputsFromModule( module, relatedFrom ) )
                {
                    if( output.InternallyVisible )
                        continue;

                    if( outputs.Contains( output ) )
                        continue;

                    if( !output.IsConnected )
                    {
                        outputs.Add( output );
                    }
                    else
                    {
                        // On a nested group, a connected output is exposed only if no input
                        // anywhere in relatedFrom's tree reads from it. This holds even if the
                        // output also feeds something outside that tree.
                        if( relatedFrom.ParentModule != null )
                            if( !OutputConnectedToAnyInner( output, relatedFrom.SubModules ) )
                                outputs.Add( output );
                    }
                }
            }
        }

        private List<ParameterProperties> _GetVisibleParameters( GroupModule relatedFrom )
        {
            var result = new List<ParameterProperties>();
            foreach( var module in mSubModules )
            {
                // The nested group's list, already filtered by its own call, is added here without
                // a duplicate check. The second pass through GetParametersFromModule then skips
                // those entries because they are already present.
                if( module is GroupModule )
                    result.AddRange( ( module as GroupModule )._GetVisibleParameters( relatedFrom ) );
                foreach( var parameter in GetParametersFromModule( module, relatedFrom ) )
                {
                    // Only ModuleParameter carries InternallyVisible, so other parameter kinds
                    // skip this test.
                    var moduleParameter = parameter as ModuleParameter;
                    if( moduleParameter != null && moduleParameter.InternallyVisible )
                        continue;

                    if( result.Contains( parameter ) )
                        continue;

                    // Parameters from nested groups are dropped unless they are ModuleParameters
                    // or belong to the top group's own list.
                    if( parameter is ModuleParameter )
                    {
                        result.Add( parameter );
                    }
                    else if( relatedFrom.Parameters.Contains( parameter ) )
                    {
                        result.Add( parameter );
                    }
                }
            }
            // A new list is built on each call, and nothing is cached between queries.
            return result;
        }

        private IEnumerable<ModuleInput> GetInputsFromModule( BaseModule module, GroupModule relatedFrom )
        {
            // A nested group contributes its filtered view, not its own Inputs list.
            if( module is GroupModule )
                return ( module as GroupModule )._GetNonConnectedInputs( relatedFrom );
            // An ordinary module hands over all of its inputs, and the caller does the filtering.
            return module.Inputs;
        }

        private IEnumerable<ModuleOutput> GetOutputsFromModule( BaseModule module, GroupModule relatedFrom )
        {
            if( module is GroupModule )
                return ( module as GroupModule )._GetNonConnectedOutputs( relatedFrom );
            return module.Outputs;
        }

        private IEnumerable<ParameterProperties> GetParametersFromModule( BaseModule module, GroupModule relatedFrom )
        {
            if( module is GroupModule )
                return ( module as GroupModule )._GetVisibleParameters( relatedFrom );
            return module.Parameters;
        }

        /// <summary>
        /// Searches recursively, including modules inside nested groups.
        /// </summary>
        private bool InputConnectedToAnyInner( ModuleInput input, IEnumerable<BaseModule> modules )
        {
            // At the start, modules is relatedFrom.SubModules; on each recursion it is a nested
            // group's children.
            foreach( var module in modules )
            {
                if( module is GroupModule )
                    if( InputConnectedToAnyInner( input, ( module as GroupModule ).SubModules ) )
                        return true;
                foreach( var output in module.Outputs )
                {
                    if( input.FromOutput == output )
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This mirrors InputConnectedToAnyInner in the other direction. It returns true as soon as
        /// any inner input, including those in nested groups, takes this output as its FromOutput.
        /// </summary>
        private bool OutputConnectedToAnyInner( ModuleOutput output, IEnumerable<BaseModule> modules )
        {
            foreach( var module in modules )
            {
                if( module is GroupModule )
                    if( OutputConnectedToAnyInner( output, ( module as GroupModule ).SubModules ) )
                        return true;
                foreach( var input in module.Inputs )
                {
                    if( input.FromOutput == output )
                        return true;
                }
            }
            return false;
        }
    }
}
