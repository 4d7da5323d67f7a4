using System;

namespace PcPosClassLibrary
{
    public delegate void DataRecievedEventHandler(object sender, DataRecievedArgs e);

    /// <summary>
    /// Carries a reply, or a local error, through the DataRecieved event.
    /// </summary>
    public class DataRecievedArgs : EventArgs
    {
        public RecievedData recievedData { get; set; }
    }
}
