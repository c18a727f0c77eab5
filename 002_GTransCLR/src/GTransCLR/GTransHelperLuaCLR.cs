using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using ManagedGTrans;
using CoreGTrans;
using GTransLua;
using zalsatra;
using System.Diagnostics.CodeAnalysis;

namespace GTransCLR
{
	/// <summary>
	/// Owns the native Lua helper through an AutoPointer and forwards Lua print output to a managed
	/// callback.
	/// </summary>
	public class GTransHelperLuaCLR : IDisposable
	{
		/// <summary>
		/// Opens a Lua state; dataPath is the data folder, whose luaext folder OpenExtendedLuaLibs
		/// adds to package.path.
		/// </summary>
		public unsafe GTransHelperLuaCLR(string dataPath)
		{
			_gtransLuaHelper = new AutoPointer(GTransLuaHelper.Create(dataPath));
		}

		~GTransHelperLuaCLR()
		{
			Dispose(false);
		}

		public static ConversionInformation MakeNewConversionInformation()
		{
			return new ConversionInformation(new NativeConversionInformation());
		}

		/// <summary>
		/// A new conversion information tied to this helper's Lua state.
		/// </summary>
		public unsafe ConversionInformation MakeConversionInformation()
		{
			ConversionInformation information = MakeNewConversionInformation();
			information.Report.LuaHelper = AutoPointer.op_MemberSelection(_gtransLuaHelper)->Helper;
			GC.KeepAlive(this);
			return information;
		}

		/// <summary>
		/// The lines printed by Lua since the output was last cleared.
		/// </summary>
		public unsafe string[] LuaOutput
		{
			get
			{
				string[] result = AutoPointer.op_MemberSelection(_gtransLuaHelper)->Helper.Output;
				GC.KeepAlive(this);
				return result;
			}
		}

		/// <summary>
		/// Runs Lua code in the helper's state; false, with the message in LuaLatestErrorMessage,
		/// when it does not compile or fails.
		/// </summary>
		public unsafe bool RunLuaCode(string code)
		{
			bool result = AutoPointer.op_MemberSelection(_gtransLuaHelper)->Helper.Run(code, "code");
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// The conversions a conversion script defines (also those defined before an error); the
		/// error, with file and line, in LuaLatestErrorMessage.
		/// </summary>
		public unsafe CoordinateConversion[] GetCoordinateConversionsFromLuaScript(string file)
		{
			CoordinateConversion[] result = AutoPointer.op_MemberSelection(_gtransLuaHelper)->Helper.ReadConversions(file);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Writes the conversion as a conversion script with the header as comments; md5 is the
		/// checksum written into it.
		/// </summary>
		public unsafe bool ExportConversionToLuaFile(CoordinateConversion conversion, string filename, bool fullPrecision, string header, out string md5)
		{
			bool result = AutoPointer.op_MemberSelection(_gtransLuaHelper)->Helper.WriteConversion(conversion, filename, fullPrecision, header, out md5);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// The coordinate containers a coordinate script defines, or null after an error; LuaOutput
		/// holds what the script printed.
		/// </summary>
		public unsafe CoordinateContainer[] GetCoordinateContainersFromLuaScript(string file)
		{
			CoordinateContainer[] result = AutoPointer.op_MemberSelection(_gtransLuaHelper)->Helper.ReadContainers(file);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Writes userInfo.Container to userInfo.Filename as a coordinate script.
		/// </summary>
		public unsafe bool WriteContainerToLuaFile(LuaPluginExportUserInfo userInfo)
		{
			bool result = AutoPointer.op_MemberSelection(_gtransLuaHelper)->Helper.WriteContainer(userInfo);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// The description of a coordinate import or export plug-in file, or null with the reason
		/// in LatestError.
		/// </summary>
		public unsafe LuaPluginCoordinates ReadCoordinatesPlugin(string pluginFile)
		{
			LuaPluginCoordinates result = AutoPointer.op_MemberSelection(_gtransLuaHelper)->Helper.ReadPlugin(pluginFile);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Reads userInfo.Filename through the import plug-in; null after an error. userInfo.Options
		/// holds the options the plug-in leaves.
		/// </summary>
		public unsafe CoordinateContainer[] RunCoordinatesImportPlugin(LuaPluginCoordinates plugin, LuaPluginImportUserInfo userInfo)
		{
			CoordinateContainer[] result = AutoPointer.op_MemberSelection(_gtransLuaHelper)->Helper.RunImportPlugin(plugin, userInfo);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Writes userInfo.Container to userInfo.Filename through the export plug-in.
		/// userInfo.Options holds the options the plug-in leaves.
		/// </summary>
		public unsafe bool RunCoordinatesExportPlugin(LuaPluginCoordinates plugin, LuaPluginExportUserInfo userInfo)
		{
			bool result = AutoPointer.op_MemberSelection(_gtransLuaHelper)->Helper.RunExportPlugin(plugin, userInfo);
			GC.KeepAlive(this);
			return result;
		}

		private void DisposeManagedResources()
		{
		}

		public unsafe void ClearLuaOutput()
		{
			Module1.ClearLuaOutput(AutoPointer.op_MemberSelection(_gtransLuaHelper));
			GC.KeepAlive(this);
		}

		public unsafe string LuaLatestErrorMessage
		{
			get
			{
				string result = Module1.GetBufferText(Module1.GetLatestLuaError(AutoPointer.op_MemberSelection(_gtransLuaHelper)));
				GC.KeepAlive(this);
				return result;
			}
		}

		public unsafe void OpenExtendedLuaLibs()
		{
			Module1.OpenExtendedLibraries(AutoPointer.op_MemberSelection(_gtransLuaHelper));
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Called from native code with a native string. The text is converted to a managed string
		/// before the managed callback is invoked.
		/// </summary>
		public unsafe void unmanagedPrintCallback(std.NativeStringBuffer* str)
		{
			string text = Module1.GetBufferText(str);
			_callback(text);
			GC.KeepAlive(this);
		}

		public unsafe string LatestError
		{
			get
			{
				string result = Module1.GetBufferText(Module1.GetLatestLuaError(AutoPointer.op_PointerDereference(_gtransLuaHelper)));
				GC.KeepAlive(this);
				return result;
			}
		}

		private void ReleaseUnmanagedResources()
		{
			_gtransLuaHelper.reset(0L);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// When disposing, the AutoPointer is disposed in a finally block so that it is freed even
		/// if managed cleanup throws. The finalizer path only resets the pointer.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					DisposeManagedResources();
				}
				finally
				{
					((IDisposable)_gtransLuaHelper).Dispose();
				}
			}
			else
			{
				ReleaseUnmanagedResources();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		private readonly AutoPointer _gtransLuaHelper;

		private PrintCallbackDelegate _callback;

		private UnmanagedPrintCallbackDelegate _unmanagedCallback;
	}
}
