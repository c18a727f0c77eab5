using System.Runtime.InteropServices;
using CoreGTrans;
using GTransLua;

/// <summary>
/// The native helpers that the managed classes call, done in managed code. The rest of Module1
/// (src/Module1.cs) is the native C++ glue and stays out of the build.
/// </summary>
internal partial class Module1
{
    /// <summary>
    /// HasWarnings of the engine-side conversion information.
    /// </summary>
    internal static unsafe bool GetHasWarnings(ConversionInformation* information)
    {
        return information->Report.HasWarnings;
    }

    /// <summary>
    /// HasOperatorWarnings of the engine-side conversion information.
    /// </summary>
    internal static unsafe bool GetHasOperatorWarnings(ConversionInformation* information)
    {
        return information->Report.HasOperatorWarnings;
    }

    /// <summary>
    /// Reads IgnoreChecksums of the engine-side conversion information.
    /// </summary>
    internal static unsafe bool GetIgnoreChecksums(ConversionInformation* information)
    {
        return information->Report.IgnoreChecksums;
    }

    /// <summary>
    /// Writes IgnoreChecksums of the engine-side conversion information.
    /// </summary>
    internal static unsafe void SetIgnoreChecksums(ConversionInformation* information, [MarshalAs(UnmanagedType.U1)] bool ignoreChecksums)
    {
        information->Report.IgnoreChecksums = ignoreChecksums;
    }

    /// <summary>
    /// Clears the captured Lua output.
    /// </summary>
    internal static unsafe void ClearLuaOutput(GTransLuaHelper* helper)
    {
        helper->Helper.ClearOutput();
    }

    /// <summary>
    /// The latest Lua error message.
    /// </summary>
    internal static unsafe std.NativeStringBuffer* GetLatestLuaError(GTransLuaHelper* helper)
    {
        return &helper->LatestError;
    }

    /// <summary>
    /// Adds the extension folder of the data path to the Lua package path.
    /// </summary>
    internal static unsafe void OpenExtendedLibraries(GTransLuaHelper* helper)
    {
        helper->Helper.OpenExtendedLibraries();
    }

    /// <summary>
    /// The text of a string buffer.
    /// </summary>
    internal static unsafe string GetBufferText(std.NativeStringBuffer* buffer)
    {
        return buffer->Text;
    }
}
