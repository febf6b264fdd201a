namespace Brimerel.Xcalibur.Service.Contracts.DataModel
{
    /// <summary>
    /// One changed item of a history diff, with its old and new value.
    /// </summary>
    public class HistoryRecord
    {
        public string OldValue { get; set; }

        public string NewValue { get; set; }

        public string ItemChanged { get; set; }

        public string ChangeType { get; set; }

        public string OldRow { get; set; }

        public string NewRow { get; set; }
    }
}
