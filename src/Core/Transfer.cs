using System;
using System.Xml;

namespace Quest.MaintenancePlan.PL.Core
{
    public enum TransferID
    {
        Plan,
        Subplan
    }

    /// <summary>
    /// Copied plan or subplan XML, stamped with the source's style, server and engine version so
    /// that a paste can be refused elsewhere.
    /// </summary>
    public class Transfer
    {
        public Transfer(TransferID transferID, XmlDocument document)
        {
            TransferID = transferID;
            Document = document;
        }

        public TransferID TransferID { get; private set; }

        public XmlDocument Document { get; private set; }

        public bool Legacy { get; set; }

        public string Server { get; set; }

        public Version CreateVersion { get; set; }
    }

    public interface ITransfer
    {
        Transfer Copy();
        void Paste(Transfer transfer);
        bool CanPaste(Transfer transfer);
    }
}
