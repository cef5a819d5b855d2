namespace VMS
{
    /// <summary>
    /// An event type (trigger_type: rowid, trigger_name) in the settings' list of the types whose events pop up on the
    /// live view (PlusConfiguration.FlashEventTypes), selected or not; the shape of the live walls' TriggerType.
    /// </summary>
    public class TriggerType
    {
        public int ID { get; set; }
        public bool IsSelected { get; set; }
        public string Name { get; set; }
        public TriggerType(int id, bool isSelected, string name)
        {
            ID = id;
            IsSelected = isSelected;
            Name = name;
        }
    }
}
