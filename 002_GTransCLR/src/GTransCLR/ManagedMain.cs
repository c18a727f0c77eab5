/*
 * Declares an internal unsafe callback type that takes a raw NativeStringBuffer pointer and
 * returns nothing.
 */
namespace GTransCLR {
	internal unsafe delegate void UnmanagedPrintCallbackDelegate(NativeStringBuffer* str);
}
