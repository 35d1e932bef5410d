using System.Collections.Generic;
using DataStreamer;
using DataStreamer.Types;

namespace ValraVo.Network.Messages
{
    /// <summary>
    /// Enables sync of parameter communication between client and server. Pack #705.
    /// </summary>
    public class ParameterMessage : PrireNexMessageBase
    {
        #region Fields & Properties
        /// <summary>
        /// Gets the ID of the DSP.
        /// </summary>
        public TypeUInteger32 DspID { get; private set; }
        /// <summary>
        /// Gets the index of the parameter.
        /// </summary>
        public TypeUInteger16 ParameterIndex { get; private set; }
        /// <summary>
        /// Gets the value of the parameter.
        /// </summary>
        public TypeFloat32 Value { get; private set; }
        #endregion
        #region Constructor
        /// <summary>
        /// Initialize the parameter message.
        /// </summary>
        public ParameterMessage()
            : base(705)
        { }
        
        /// <summary>
        /// The fields are added in the order DSP ID, parameter index, value. Each property keeps a
        /// reference to the instance added here.
        /// </summary>
        protected override void InitializePayload(List<IBitStreamer> payload)
        {
            // The private setters mean only this method assigns these properties.
            payload.Add(DspID = new TypeUInteger32());
            payload.Add(ParameterIndex = new TypeUInteger16());
            payload.Add(Value = new TypeFloat32());
        }
        #endregion
    }
}
