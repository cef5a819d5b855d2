namespace QRecord_sd
{
    // Wait, Recording, Disconnected, RecordEnd and Fail are the states a recorder reports and its supervisor (059) reads.
    public enum RecordStates { Stop, Open,Connect, Record,Error, Wait, Recording, Disconnected, RecordEnd, Fail }
}
