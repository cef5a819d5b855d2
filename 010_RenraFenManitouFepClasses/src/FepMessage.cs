namespace RenraFen.Manitou.FepClasses
{
    /// <summary>
    /// A message that ConnectionBase sends to the front-end processor, one line each.
    /// </summary>
    public abstract class FepMessage
    {
        /// <summary>
        /// The message as it goes on the wire, without the line end.
        /// </summary>
        public abstract string FormatFepMessage();

        public virtual string FormatFepMessageToLog()
        {
            return this.FormatFepMessage();
        }
    }
}
