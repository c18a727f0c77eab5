/*
 * Static helpers that sit between managed code and native objects. The release and free routines
 * pass an object, or the pointer held in its first eight bytes, on to one native routine. The
 * sized allocators reject counts whose byte size would overflow, then choose an allocator at the
 * 4096-byte mark. The Get and Init methods read and write a single pointer slot. The second half
 * drives module load and unload: a GCHandle inside a LanguageSupport block carries the current
 * failure message, the counter ara goes up on load and down on unload or failure, and the at-exit
 * lists are set up after AcquireInitLock stores an object.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using f;

internal partial class Module1
{
    /// <summary>
    /// Hands the object straight to atd. The other Release methods below each forward to one native
    /// routine in the same way.
    /// </summary>
    internal static unsafe void ReleaseBo(std.bo* self)
    {
        atd(self);
    }

    internal static unsafe void ReleaseBn(std.bn* self)
    {
        ate(self);
    }

    /// <summary>
    /// Has no body, so calling it does nothing. The same holds for the other empty Destroy methods
    /// and for ConstructDoubleRange.
    /// </summary>
    internal static unsafe void DestroyW(std.w* self)
    {
    }

    internal static unsafe void DestroyBxty(std.aa._Bxty* self)
    {
    }

    internal static unsafe void ConstructDoubleRange(double* _First, double* _Last, std.cd* _Al)
    {
    }

    internal static unsafe void FreeLongAllocation(std.ch* self)
    {
        // The first eight bytes are read as a pointer, and ate is called only when that pointer is
        // non-zero, so an object that never got a block frees nothing. The Free...Block methods
        // below follow the same pattern with their own routines.
        ulong num = (ulong)(*(long*)self);
        if (num != 0L)
        {
            ate(num);
        }
    }

    internal static unsafe ulong GetMaxAllocationSize(std.NativeStringBuffer* self)
    {
        // Always long.MaxValue, whatever the buffer holds.
        return 9223372036854775807L;
    }

    internal static unsafe sbyte* AllocateSbytes(std.ab* _Al, ulong* _Capacity)
    {
        *(long*)_Capacity += 1L;
        ulong num = (ulong)(*(long*)_Capacity);
        void* result;
        // Requests of 4096 bytes or more go to atv, smaller non-zero requests go to @new, and zero
        // returns null without allocating. Every allocator below splits the same way.
        if (num >= 4096UL)
        {
            result = atv(num);
        }
        else if (num != 0L)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        *(long*)_Capacity += -1L;
        return (sbyte*)result;
    }

    internal static unsafe std.NativeStringBuffer* AllocateU32Array(std.cb* self, ulong _Count)
    {
        // 576460752303423487 is the largest count whose product with 32 still fits in 64 bits, so
        // any larger count goes to asm before the multiplication.
        if (_Count > 576460752303423487UL)
        {
            asm();
        }
        // For example, 3 elements give 96 bytes and are served by @new, while 128 elements give
        // exactly 4096 bytes and go to atv.
        ulong num = _Count * 32UL;
        void* result;
        if (num >= 4096UL)
        {
            result = atv(num);
        }
        else if (num != 0L)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (std.NativeStringBuffer*)result;
    }

    internal static unsafe double* AllocateDoubleArray(std.cd* self, ulong _Count)
    {
        // 2305843009213693951 is the largest count that can be multiplied by 8 without wrapping.
        if (_Count > 2305843009213693951UL)
        {
            asm();
        }
        ulong num = _Count * 8UL;
        void* result;
        if (num >= 4096UL)
        {
            result = atv(num);
        }
        else if (num != 0L)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (double*)result;
    }

    internal static unsafe void ReleaseDr(std.dr* self)
    {
        aul((std.dv*)self);
    }

    internal static unsafe void FreeConversionInfo(std.dq* self)
    {
        // The first eight bytes hold a pointer to a ConversionInformation. bvw runs on it, and
        // then delete receives it together with 376.
        ulong num = (ulong)(*(long*)self);
        if (num != 0L)
        {
            void* item = (void*)num;
            bvw((CoreGTrans.ConversionInformation*)item);
            delete(item, 376UL);
        }
    }

    internal static unsafe void ReleaseDv(std.dv* self)
    {
        aul(self);
    }

    internal static unsafe void ReleaseDw(std.dw* self)
    {
        aum(self);
    }

    internal static unsafe void ReleaseDx(std.dx* self)
    {
        aun(self);
    }

    internal static unsafe void FreeEf(std.ef* self, [MarshalAs(UnmanagedType.U1)] bool _Dealloc)
    {
        // The 16 bytes are released only when _Dealloc is true; otherwise the call does nothing.
        if (_Dealloc)
        {
            delete(self, 16UL);
        }
    }

    internal static unsafe void DestroyException(std.exception* exception)
    {
    }

    internal static unsafe void ReleaseFj(std.RecordAlpha* self)
    {
        axs(self);
    }

    internal static unsafe void ReleaseFk(std.RecordBeta* self)
    {
        axt(self);
    }

    internal static unsafe void ReleaseFl(std.RecordGamma* self)
    {
        axu(self);
    }

    internal static unsafe void ReleaseFm(std.fm* self)
    {
        axv(self);
    }

    internal static unsafe void ReleaseFo(std.fo* self)
    {
        axw(self);
    }

    /// <summary>
    /// Builds a new flag set from _Mode one bit at a time. Bit 1 clear starts the result at 4, and
    /// bit 1 set starts it at 0. Bit 2 clear adds 2, bit 8 adds 8, and bit 4 adds 16. For example,
    /// _Mode 0 gives 6, _Mode 1 gives 2, _Mode 2 gives 4, and _Mode 9 gives 10.
    /// </summary>
    internal static int ComputeOpenMode(int _Mode)
    {
        int num = 0;
        int num2;
        if ((_Mode & 1) != 0)
        {
            num2 = num;
        }
        else
        {
            num2 = 4;
        }
        num = num2;
        if ((_Mode & 2) == 0)
        {
            num |= 2;
        }
        if ((_Mode & 8) != 0)
        {
            num |= 8;
        }
        if ((_Mode & 4) != 0)
        {
            num |= 16;
        }
        return num;
    }

    internal static unsafe void ReleaseEllipsoidDb(q.SqliteDB.es* self)
    {
        // Reinterprets the pointer as an EllipsoidDB and hands it to byo. The next three methods
        // do the same for the geoid model, reference system and coordinate system types.
        byo((GTransSQLite.EllipsoidDB*)self);
    }

    internal static unsafe void ReleaseGeoidModelDb(q.SqliteDB.et* self)
    {
        byp((GTransSQLite.GeoidModelDB*)self);
    }

    internal static unsafe void ReleaseReferenceSystemDb(q.SqliteDB.eu* self)
    {
        byq((GTransSQLite.ReferenceSystemDB*)self);
    }

    internal static unsafe void ReleaseCoordinateSystemDb(q.SqliteDB.ev* self)
    {
        byr((GTransSQLite.CoordinateSystemDB*)self);
    }

    internal static unsafe q.ez* GetEzPointer(std.gf* self)
    {
        // Returns the pointer held in the first eight bytes without checking it. The other
        // Get...Pointer methods read the same slot of their own types.
        return (q.ez*)(*(long*)self);
    }

    internal static unsafe q.fi* GetFiPointer(std.gi* self)
    {
        return (q.fi*)(*(long*)self);
    }

    internal static unsafe q.fc* GetFcPointer(std.gl* self)
    {
        return (q.fc*)(*(long*)self);
    }

    internal static unsafe q.ff* GetFfPointer(std.go* self)
    {
        return (q.ff*)(*(long*)self);
    }

    /// <summary>
    /// Stores _Parg in the first eight bytes and returns the same object; _Pvector is never read.
    /// The other Init methods below behave the same way.
    /// </summary>
    internal static unsafe std.gg* InitEzPointer(std.gg* self, q.ez* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal static unsafe std.gj* InitFiPointer(std.gj* self, q.fi* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal static unsafe std.gm* InitFcPointer(std.gm* self, q.fc* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal static unsafe std.gp* InitFfPointer(std.gp* self, q.ff* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)self = (long)_Parg;
        return self;
    }

    internal static unsafe q.gn* GetGnPointer(std.fe* self)
    {
        return (q.gn*)(*(long*)self);
    }

    internal static unsafe std.bu* WriteByteToStream(std.bu* _Ostr, byte _Ch)
    {
        // Passes the byte on to ayg as an sbyte and returns whatever ayg returns.
        return ayg(_Ostr, (sbyte)_Ch);
    }

    internal static unsafe q.gk* GetGkPointer(std.fb* self)
    {
        return (q.gk*)(*(long*)self);
    }

    internal static unsafe q.gh* GetGhPointer(std.fh* self)
    {
        return (q.gh*)(*(long*)self);
    }

    internal static unsafe q.ge* GetGePointer(std.ey* self)
    {
        return (q.ge*)(*(long*)self);
    }

    internal static unsafe void DestroyRefCountBase(std._Ref_count_base* self)
    {
    }

    internal static unsafe void FreeHrBlock(std.hr* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0L)
        {
            bct((std.hq*)self, num);
        }
    }

    internal static unsafe void ReleaseDz(std.dz* self)
    {
        bcu(self);
    }

    internal static unsafe void ReleaseEa(std.ea* self)
    {
        bcv(self);
    }

    internal static unsafe void FreeHsBlock(std.hs* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0L)
        {
            bcv(num);
        }
    }

    internal static unsafe void DestroyHt(std.ht* self)
    {
    }

    internal static unsafe int* AllocateIntArray(std.ed* self, ulong _Count)
    {
        // 4611686018427387903 is the largest count whose product with 4 fits in 64 bits.
        if (_Count > 4611686018427387903UL)
        {
            asm();
        }
        ulong num = _Count * 4UL;
        void* result;
        if (num >= 4096UL)
        {
            result = atv(num);
        }
        else if (num != 0L)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (int*)result;
    }

    internal static unsafe void* GetRefCountTypeInfo(std._Ref_count_base* self, type_info* typeInfo)
    {
        // Always null; neither argument is read.
        return null;
    }

    internal static unsafe void ReleaseBr(std.br* self)
    {
        bec(self);
    }

    internal static unsafe std.cf* AllocateCfArray(std.ce* self, ulong _Count)
    {
        if (_Count > 576460752303423487UL)
        {
            asm();
        }
        ulong num = _Count * 32UL;
        void* result;
        if (num >= 4096UL)
        {
            result = atv(num);
        }
        else if (num != 0L)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (std.cf*)result;
    }

    internal static unsafe void DestroyJj(std.jj* self)
    {
    }

    internal static unsafe void ReleaseIx(std.ix* self)
    {
        bil(self);
    }

    internal static unsafe void ReleaseIy(std.iy* self)
    {
        bim(self);
    }

    internal static unsafe void ReleaseIz(std.iz* self)
    {
        bin(self);
    }

    internal static unsafe void ReleaseJa(std.ja* self)
    {
        bio(self);
    }

    internal static unsafe void FreeKnBlock(std.kn* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0L)
        {
            bio(num);
        }
    }

    internal static unsafe void FreeKoBlock(std.ko* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0L)
        {
            bin(num);
        }
    }

    internal static unsafe void FreeKpBlock(std.kp* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0L)
        {
            bim(num);
        }
    }

    internal static unsafe void FreeKqBlock(std.kq* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0L)
        {
            bil(num);
        }
    }

    internal static unsafe CoreGTrans.ResidualSurfaceHeightTriangle* AllocateResidualSurfaceHeightTriangles(std.je* self, ulong _Count)
    {
        // 768614336404564650 is the largest count whose product with 24 fits in 64 bits, and the
        // plane-triangle allocator uses the same bound.
        if (_Count > 768614336404564650UL)
        {
            asm();
        }
        ulong num = _Count * 24UL;
        void* result;
        if (num >= 4096UL)
        {
            result = atv(num);
        }
        else if (num != 0L)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (CoreGTrans.ResidualSurfaceHeightTriangle*)result;
    }

    internal static unsafe CoreGTrans.ResidualSurfaceHeightCoordinate* AllocateResidualSurfaceHeightCoordinates(std.jf* self, ulong _Count)
    {
        if (_Count > 576460752303423487UL)
        {
            asm();
        }
        ulong num = _Count * 32UL;
        void* result;
        if (num >= 4096UL)
        {
            result = atv(num);
        }
        else if (num != 0L)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (CoreGTrans.ResidualSurfaceHeightCoordinate*)result;
    }

    internal static unsafe CoreGTrans.ResidualSurfacePlaneTriangle* AllocateResidualSurfacePlaneTriangles(std.jg* self, ulong _Count)
    {
        if (_Count > 768614336404564650UL)
        {
            asm();
        }
        ulong num = _Count * 24UL;
        void* result;
        if (num >= 4096UL)
        {
            result = atv(num);
        }
        else if (num != 0L)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (CoreGTrans.ResidualSurfacePlaneTriangle*)result;
    }

    internal static unsafe CoreGTrans.ResidualSurfacePlaneCoordinate* AllocateResidualSurfacePlaneCoordinates(std.jh* self, ulong _Count)
    {
        // 461168601842738790 is the largest count that can be multiplied by 40 without wrapping.
        if (_Count > 461168601842738790UL)
        {
            asm();
        }
        ulong num = _Count * 40UL;
        void* result;
        if (num >= 4096UL)
        {
            result = atv(num);
        }
        else if (num != 0L)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (CoreGTrans.ResidualSurfacePlaneCoordinate*)result;
    }

    /// <summary>
    /// Stores _Pnode in the first eight bytes; _Plist is never read.
    /// </summary>
    internal static unsafe std.mp* InitMpNode(std.mp* self, std.cg* _Pnode, std.dc* _Plist)
    {
        *(long*)self = (long)_Pnode;
        return self;
    }

    /// <summary>
    /// Builds a new managed triangle whose Indices come from bqx applied to cjv of the native
    /// triangle. The height variant below uses cis in place of cjv.
    /// </summary>
    internal static unsafe GTransCLR.ResidualSurfacePlaneTriangle ToManagedPlaneTriangle(CoreGTrans.ResidualSurfacePlaneTriangle* obj)
    {
        return new GTransCLR.ResidualSurfacePlaneTriangle
        {
            Indices = bqx(cjv(obj))
        };
    }

    internal static unsafe GTransCLR.ResidualSurfaceHeightTriangle ToManagedHeightTriangle(CoreGTrans.ResidualSurfaceHeightTriangle* obj)
    {
        return new GTransCLR.ResidualSurfaceHeightTriangle
        {
            Indices = bqx(cis(obj))
        };
    }

    internal static unsafe void FreeNjBlock(std.nj* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0L)
        {
            bsp((std.ni*)self, num);
        }
    }

    internal static unsafe void FreeNkBlock(std.nk* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0L)
        {
            bta((std.nm*)self, num);
        }
    }

    internal static unsafe void FreeDkBlock(std.dk* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0L)
        {
            btb((std.nn*)self, num);
        }
    }

    internal static unsafe void DestroyNl(std.nl* self)
    {
    }

    internal static unsafe void FreeNqBlock(std.nq* self)
    {
        ulong num = (ulong)(*(long*)self);
        if (num != 0L)
        {
            btd((std.np*)self, num);
        }
    }

    internal static unsafe void DestroyNr(std.nr* self)
    {
    }

    /// <summary>
    /// Always throws, and it wraps both the exception that stopped loading and the one raised while
    /// cleaning up after it.
    /// </summary>
    internal static void ThrowNestedModuleLoadError(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    internal static void ThrowModuleLoadError(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadError(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterUnloadHandler(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool __scrt_is_safe_for_managed_code()
    {
        // Returns false when the recorded native entry reason is 0 or 1, and true for any other
        // value.
        uint num = __scrt_native_dllmain_reason;
        if (num == 0U || num == 1U)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Ignores cookie and always returns 0.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe int KeepAliveCookie(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeStartupComplete()
    {
        int value;
        // True when bts() holds and aqz is clear, or when btt() holds, arf is clear and the native
        // startup state equals 0.
        if ((bts() && !aqz) || (btt() && !arf && __scrt_current_native_startup_state == 0))
        {
            value = 1;
        }
        else
        {
            value = 0;
        }
        return (byte)value != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsProcessExiting()
    {
        return aqx;
    }

    /// <summary>
    /// These Reset methods put the startup flags and progress markers back to their starting
    /// values. Clearing aqs in ResetStartupFlagB is what lets OnModuleUnload run its cleanup again.
    /// </summary>
    internal static void ResetStartupFlagA()
    {
        arb = 0;
    }

    internal static void ResetStartupFlagB()
    {
        aqs = 0;
    }

    internal static void ResetStartupFlagC()
    {
        ard = false;
    }

    internal static void ResetProgressA()
    {
        are = Progress.Stage0;
    }

    internal static void ResetProgressB()
    {
        aqu = Progress.Stage0;
    }

    internal static void ResetProgressC()
    {
        arh = Progress.Stage0;
    }

    internal static void ResetProgressD()
    {
        aqw = Progress.Stage0;
    }

    [SecuritySafeCritical]
    internal unsafe static void OnAppDomainInitFailed(LanguageSupport* languageSupport)
    {
        // Stores this stage's text in the handle first, so a failure later reported through
        // GetHandleMessage names it, and then calls btw.
        SetHandleMessage((Block8Bytes*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        btw();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void OnUnloadRegistrationFailed(LanguageSupport* languageSupport)
    {
        // Sets this stage's message and then registers OnModuleUnload with the module
        // uninitializer.
        SetHandleMessage((Block8Bytes*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
        RegisterUnloadHandler(new EventHandler(OnModuleUnload));
    }

    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    [SecurityCritical]
    internal unsafe static int RunExitCleanup(void* cookie)
    {
        // Runs _exit_callback and clears aqz. _cexit runs only while arc is set, after which the
        // startup state returns to uninitialized and arc is cleared, so a second call skips that
        // step. arf is cleared either way.
        _exit_callback();
        aqz = false;
        if (arc)
        {
            _cexit();
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
            arc = false;
        }
        arf = false;
        return 0;
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [PrePrepareMethod]
    internal static void OnModuleUnload(object sender, EventArgs e)
    {
        // Work happens only when arb is non-zero, and the exchange on aqs lets only the first
        // caller through until ResetStartupFlagB clears it. That caller lowers ara, runs the app
        // exit callback, and calls bun only if the count reached zero. For example, ara 1 becomes
        // 0 and bun runs, while ara 2 becomes 1 and bun does not run.
        if (arb != 0 && Interlocked.Exchange(ref aqs, 1) == 0)
        {
            bool flag = Interlocked.Decrement(ref ara) == 0;
            RunAppExitCallback();
            if (flag)
            {
                bun();
            }
        }
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal unsafe static void HandleRegistrationFailure(LanguageSupport* languageSupport, Exception innerException)
    {
        // Undoes the increment made in LoadNativeModule in the same way as OnModuleUnload. Any
        // exception thrown during this is wrapped, together with innerException, in a
        // ModuleLoadExceptionHandlerException.
        try
        {
            bool flag = Interlocked.Decrement(ref ara) == 0;
            RunAppExitCallback();
            if (flag)
            {
                bun();
            }
        }
        catch (Exception nestedException)
        {
            ThrowNestedModuleLoadError(innerException, nestedException);
        }
        catch
        {
            ThrowNestedModuleLoadError(innerException, null);
        }
    }

    [SecurityCritical]
    internal unsafe static LanguageSupport* CreateHandleHolder(LanguageSupport* languageSupport)
    {
        // Gives the block a fresh GCHandle. This must happen before SetHandleMessage,
        // GetHandleMessage or LoadNativeModule use the block, since they read its first eight
        // bytes as a handle.
        AllocateHandle((Block8Bytes*)languageSupport);
        return languageSupport;
    }

    [SecurityCritical]
    internal unsafe static void DisposeHandleHolder(LanguageSupport* languageSupport)
    {
        // Afterwards the block holds 0, so the message methods must not use it again until
        // CreateHandleHolder runs.
        FreeHandle((Block8Bytes*)languageSupport);
    }

    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal unsafe static void LoadNativeModule(LanguageSupport* languageSupport)
    {
        // flag records whether ara was raised, so the failure paths undo only an increment that
        // actually happened.
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetHandleMessage((Block8Bytes*)languageSupport, "The C++ module failed to load.\n");
            // The increment sits in the finally of an empty try inside a prepared constrained
            // region, and the runtime does not interrupt such a finally with a thread abort, so
            // ara and flag change together.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref ara);
                flag = true;
            }
            // Any exception from buk takes one of the catch paths below, which first undo the
            // count and then throw a ModuleLoadException.
            buk(languageSupport);
        }
        catch (Exception ex)
        {
            if (flag)
            {
                HandleRegistrationFailure(languageSupport, ex);
            }
            // The message is read back from the handle, so it carries whatever text was last
            // stored there.
            ThrowModuleLoadError(GetHandleMessage((Block8Bytes*)languageSupport), ex);
        }
        catch
        {
            if (flag)
            {
                HandleRegistrationFailure(languageSupport, null);
            }
            ThrowModuleLoadError(GetHandleMessage((Block8Bytes*)languageSupport), null);
        }
    }

    [SecuritySafeCritical]
    internal unsafe static string GetHandleMessage(Block8Bytes* handle)
    {
        // The first eight bytes are treated as a GCHandle whose target is cast to string, so a
        // target of any other type makes the cast throw.
        long value2 = *(long*)handle;
        System.IntPtr value = new IntPtr(value2);
        GCHandle gCHandle = (GCHandle)value;
        return (string)gCHandle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static Block8Bytes* SetHandleMessage(Block8Bytes* handle, string message)
    {
        // Replaces the handle's target, leaves the block itself as it is, and returns the block.
        long value2 = *(long*)handle;
        IntPtr value = new IntPtr(value2);
        GCHandle gCHandle = (GCHandle)value;
        gCHandle.Target = message;
        return handle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void FreeHandle(Block8Bytes* handle)
    {
        long value2 = *(long*)handle;
        IntPtr value = new IntPtr(value2);
        GCHandle gCHandle = (GCHandle)value;
        gCHandle.Free();
        *(long*)handle = 0L;
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static Block8Bytes* AllocateHandle(Block8Bytes* handle)
    {
        // Allocates a normal handle with a null target, which SetHandleMessage fills in later.
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        void* pointer = intPtr.ToPointer();
        *(long*)handle = (long)pointer;
        return handle;
    }

    internal unsafe static void RegisterAtExit()
    {
        // Passes the address of buz to _atexit_m as an unmanaged function pointer.
        delegate*<void> ptr = &buz;
        _atexit_m(ptr);
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static ValueType GetStoredExitValue()
    {
        // arx holds a handle value that is turned back into a GCHandle and returned boxed; when
        // arx is null, null is returned.
        if (arx != null)
        {
            ulong value2 = (ulong)arx;
            IntPtr value = new IntPtr((long)value2);
            return (ValueType)GCHandle.FromIntPtr(value);
        }
        return null;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void SetStoredExitValue(object value)
    {
        // Clears arx before handing the new object to bvd.
        arx = null;
        bvd(value);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasStoredValue()
    {
        int value;
        if (bve() == null)
        {
            value = 0;
        }
        else
        {
            value = 1;
        }
        return (byte)value != 0;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void IncrementLockDepth()
    {
        // When no object is stored yet, a new one is stored and the depth reset to 0 before adding
        // one, so the first call leaves it at 1 and each later call only adds one.
        if (!HasStoredValue())
        {
            SetStoredExitValue(new object());
            ary = 0;
        }
        ary++;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void DecrementLockDepth()
    {
        // Each call should match an earlier IncrementLockDepth, and bvf runs when the count gets
        // back to 0.
        ary--;
        if (ary == 0)
        {
            bvf();
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterLock()
    {
        // Blocks until this thread owns the monitor of the stored object. ExitLock must then
        // follow on the same thread.
        Monitor.Enter(bve());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ExitLock()
    {
        Monitor.Exit(bve());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterLock()
    {
        bool result = false;
        // The monitor is entered only when an object is stored, and the result tells the caller
        // whether it was entered.
        if (HasStoredValue())
        {
            EnterLock();
            result = true;
        }
        return result;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitLock()
    {
        bool result = false;
        if (HasStoredValue())
        {
            ExitLock();
            result = true;
        }
        return result;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AcquireInitLock()
    {
        // Raising the depth creates the object when needed, and the result reports whether one is
        // now stored. The monitor itself is not entered here.
        IncrementLockDepth();
        return HasStoredValue();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseInitLock()
    {
        DecrementLockDepth();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static int _initatexit_m()
    {
        bool flag = true;
        int result = 0;
        if (AcquireInitLock() == flag)
        {
            // 256 bytes hold 32 eight-byte function pointers, which matches the capacity of 32
            // stored in arw.
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            void* pointer = intPtr.ToPointer();
            // The block address is stored in encoded form, and the begin and end pointers start at
            // the same address.
            System.IntPtr intPtr2 = (IntPtr)EncodePointer(pointer);
            delegate*<void>* ptr = (delegate*<void>*)intPtr2.ToPointer();
            arv = ptr;
            arz = arv;
            arw = 32UL;
            result = 1;
        }
        // Returns 1 only when an object was stored; otherwise it returns 0 and allocates nothing.
        return result;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_app_domain()
    {
        bool flag = true;
        if (AcquireInitLock() == flag)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            void* pointer = intPtr.ToPointer();
            System.IntPtr intPtr2 = (IntPtr)EncodePointer(pointer);
            delegate*<void>* ptr = (delegate*<void>*)intPtr2.ToPointer();
            __onexitbegin_app_domain = ptr;
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32UL;
        }
        // Returns 1 whether or not the list was set up, unlike _initatexit_m.
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(ThisModule).Module.ModuleHandle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        // The pointer value is read as a metadata token for a method of this module, and that
        // method's entry point is returned as a function pointer.
        return (delegate*<void*>)GetThisModuleHandle().ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer().ToPointer();
    }
}
