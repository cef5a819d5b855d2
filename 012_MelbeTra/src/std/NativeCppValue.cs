/*
 * The copy operation delegates to swap, which exchanges the target and source native values.
 */
namespace std;

using Microsoft.VisualC;
using System.Runtime.CompilerServices;

[DebugInfoInPDB, MiscellaneousBits(64)]
[NativeCppClass]
internal struct NativeCppValue
{
    [SpecialName]
    public static unsafe void CopyFrom(NativeCppValue* target, NativeCppValue* source)
    {
        Module1.swap(target, source);
    }
}
