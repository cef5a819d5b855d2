namespace QRecord_sd
{
    public enum RecordStates { Stop, Open,Connect, Record,Error }
}
