/*
 * Lists the transport choices: TCP, UDP and UDP multicast.
 */
namespace BelviMex.Define
{
  public enum OverTypes
  {
    /// <summary>
    /// Values start at one, so a default zero matches no member.
    /// </summary>
    TCP = 1,
    UDP = 2,
    UDP_Multicast = 3,
  }
}
