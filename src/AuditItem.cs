namespace Brimerel.Xcalibur.Service.Contracts.DataModel
{
    /// <summary>
    /// One audited item: its value, what it is and the kind of change.
    /// </summary>
    public class AuditItem
    {
        public string Data { get; set; }

        public string ItemChanged { get; set; }

        public string Type { get; set; }
    }
}
