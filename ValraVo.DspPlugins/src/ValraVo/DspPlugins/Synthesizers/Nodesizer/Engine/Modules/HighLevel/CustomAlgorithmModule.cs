/*
 * Evaluates a user-written math expression once per buffer and writes the result to the output.
 * The six inputs are bound as variables named by their first letter, and T is a running sample
 * counter. Input buffers are bound to the CalculatorEngine when a connection is made and cleared
 * when it is removed. ResetTimeArray rebuilds the calculator, with T and every attached input,
 * whenever the buffer size changes. The raw expression is saved and loaded through the "algo"
 * property and can also be edited as a string parameter.
 */
using System;
using System.Text;
using System.Collections.Generic;
using SoundEngine3;
using RaltaTo.Core.Components.Calculator;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SharpDepend.Storage;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.HighLevel
{
    [ModuleDisplay( "Algorithm" )]
    public class CustomAlgorithmModule : BaseModule
    {
        public readonly ModuleInput A;
        public readonly ModuleInput B;
        public readonly ModuleInput C;
        public readonly ModuleInput X;
        public readonly ModuleInput Y;
        public readonly ModuleInput Z;
        public readonly ModuleOutput Out;

        /// <summary>
        /// Reused by the Algorithm setter and cleared after each use.
        /// </summary>
        private StringBuilder mSB = new StringBuilder();
        private CalculatorEngine mCalculator;
        private ModuleParameter algorithmStringParameter;
        private double[] mTime;
        private int mNextSample;
        /// <summary>
        /// Input letters mapped to the upstream buffers bound to them, kept so ResetTimeArray can
        /// rebind them to a new calculator.
        /// </summary>
        Dictionary<char, WaveFormBuffer> mAttachedParameters = new Dictionary<char, WaveFormBuffer>();
        string mExpression;
        /// <summary>
        /// The expression with all whitespace removed, which is what the calculator actually
        /// receives.
        /// </summary>
        string mExpressionOptimized;
        public string Algorithm
        {
            get { return mExpression; }
            set
            {
                // Whitespace is stripped before the text reaches the calculator: "sin(T * 0.1) +
                // A" becomes "sin(T*0.1)+A". The unstripped text is still what the getter returns.
                for( int i = 0; i < value.Length; i++ )
                    if( !char.IsWhiteSpace( value[i] ) )
                        mSB.Append( value[i] );
                mExpression = value;
                mCalculator.Expression = (mExpressionOptimized = mSB.ToString());
                mSB.Clear();
            }
        }

        public CustomAlgorithmModule( ModuleManager manager )
            : base( manager )
        {
            AddInput( A = new ModuleInput( "A", IOType.Audio, this ) );
            AddInput( B = new ModuleInput( "B", IOType.Audio, this ) );
            AddInput( C = new ModuleInput( "C", IOType.Audio, this ) );
            AddInput( X = new ModuleInput( "X", IOType.Audio, this ) );
            AddInput( Y = new ModuleInput( "Y", IOType.Audio, this ) );
            AddInput( Z = new ModuleInput( "Z", IOType.Audio, this ) );
            AddOutput( Out = new ModuleOutput( "Out", IOType.Audio, this ) );

            A.OnConnected += OnConnected;
            A.OnDisconnected += OnDisconnected;
            B.OnConnected += OnConnected;
            B.OnDisconnected += OnDisconnected;
            C.OnConnected += OnConnected;
            C.OnDisconnected += OnDisconnected;
            X.OnConnected += OnConnected;
            X.OnDisconnected += OnDisconnected;
            Y.OnConnected += OnConnected;
            Y.OnDisconnected += OnDisconnected;
            Z.OnConnected += OnConnected;
            Z.OnDisconnected += OnDisconnected;

            algorithmStringParameter = new ModuleParameter( this );
            algorithmStringParameter.Label = "Expression";
            algorithmStringParameter.Flags = ParameterPropertiesFlags.StringValue;
            algorithmStringParameter.DirectGetObject += AlgorithmStringParameter_DirectGetObject;
            algorithmStringParameter.DirectSetObject += AlgorithmStringParameter_DirectSetObject;
            AddParameter( algorithmStringParameter );

            // Must run before Algorithm is assigned, because the Algorithm setter writes to
            // mCalculator, which this call creates.
            ResetTimeArray( SoundEngineContext.BufferSize );

            Algorithm = "sin(T*0.1)+A";
        }

        public override void SetData( CustomNode data )
        {
            // The unstripped expression is what gets stored, so the user's formatting survives a
            // save and reload.
            data.AddProperty( "algo", Algorithm );
        }

        public override void GetData( CustomNode data )
        {
            Algorithm = data.GetPropertyValue( "algo" );
        }

        private void ResetTimeArray( int bufferSize )
        {
            // A new engine replaces the old one, so the expression, T and every attached input
            // have to be bound to it again below.
            mCalculator = new CalculatorEngine( bufferSize );
            mCalculator.Expression = mExpressionOptimized;
            mTime = new double[ SoundEngineContext.BufferSize ];
            mCalculator[ 'T' ] = mTime;
            foreach( var item in mAttachedParameters )
            {
                // An attached upstream buffer whose length differs from the new size cannot be
                // rebound, so an exception is thrown instead.
                if( bufferSize != item.Value.Buffer.Length )
                    throw new Exception( "New buffer size do not match attached parameters. Can not re attach parameter for module." );
                mCalculator[ item.Key ] = item.Value.Buffer;
            }
        }

        private void OnConnected( ModuleOutput output, ModuleInput input )
        {
            // An input's first letter is its variable name, so input "A" binds to A in the
            // expression.
            char name = input.Name[ 0 ];
            // Dictionary.Add throws if this letter is already attached, so each input must be
            // disconnected before it can be connected again.
            mAttachedParameters.Add( name, output.AudioBuffer );
            mCalculator[ name ] = output.AudioBuffer.Buffer;
        }

        private void OnDisconnected( ModuleOutput output, ModuleInput input )
        {
            char name = input.Name[ 0 ];
            mAttachedParameters.Remove( name );
            // Unbinds the variable, so the expression no longer reads the disconnected buffer.
            mCalculator[ name ] = (double[])null;
        }

        object AlgorithmStringParameter_DirectGetObject()
        {
            return Algorithm;
        }
        void AlgorithmStringParameter_DirectSetObject( object value )
        {
            string text = (string) value;
            Algorithm = text;
        }

        public override void BufferSizeChanged( int bufferSize )
        {
            ResetTimeArray( bufferSize );
        }

        public override void Process()
        {
            try
            {
                // T continues across buffers. If mNextSample is 512 and the buffer holds 256
                // samples, T runs from 512 to 767 and the next buffer starts at 768.
                int time = mNextSample;
                for( int i = 0; i < mTime.Length; i++ )
                {
                    mTime[ i ] = time++;
                }
                mNextSample = time;
                mCalculator.GetResults( Out.AudioBuffer.Buffer );
            }
            catch( Exception )
            {
                Out.AudioBuffer.Clear();
            }
        }
    }
}
