/*
 * Exposes the overclocking SDK to native callers as static functions that take a pointer to a
 * caller-owned wrapper struct. ConstructSdkWrapper clears the struct's Initialized flag, and
 * InitializeOverclockingLibrary checks that flag so it skips initialization once it has succeeded
 * for that wrapper. Every query and tuning call fetches the global library handle afresh. When the
 * handle is null, each call returns a fixed fallback (false, 0, 1 or -1) or does nothing, and no
 * exception is raised. Decimal results from the SDK are converted to double or uint at this
 * boundary, and two pure functions map a core index to numeric ids through fixed offsets.
 */
using System.Runtime.InteropServices;
using Intel.Overclocking.SDK;
using Intel.Overclocking.SDK.Tuning;
using SdkWrapperLibrary;

internal class Module1
{
	/// <summary>
	/// Clears Initialized in place and hands back the same pointer. The struct must pass through
	/// here before InitializeOverclockingLibrary reads the flag, or the flag holds whatever the
	/// memory contained.
	/// </summary>
	internal static unsafe SdkWrapperForNativeCode* ConstructSdkWrapper(SdkWrapperForNativeCode* wrapper)
	{
		wrapper->Initialized = 0;
		return wrapper;
	}

	internal static unsafe void DestroySdkWrapper(SdkWrapperForNativeCode* wrapper)
	{
	}

	internal static unsafe void InitializeOverclockingLibrary(SdkWrapperForNativeCode* wrapper)
	{
		// Once the flag is 1, repeated calls return at once without touching the library.
		if (wrapper->Initialized == 0)
		{
			IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
			// A null handle leaves the flag at 0, so a later call retries initialization.
			if (library != null)
			{
				library.Initialize();
				// The flag is set only after Initialize returns. If Initialize throws, the flag
				// stays 0 and the next call tries again.
				wrapper->Initialized = 1;
			}
		}
	}

	/// <summary>
	/// U1 marshals the bool as a single byte instead of the default four-byte Win32 BOOL. Every
	/// bool return and parameter below uses the same convention.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsPlatformCompatible(SdkWrapperForNativeCode* wrapper)
	{
		// A null handle yields false, so a native caller cannot tell "incompatible" apart from
		// "library unavailable". The same holds for every bool query below.
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			return library.PlatformCompatibilityCheck();
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsMonitoringRunning(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			return library.MonitoringLib.IsRunning();
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsMonitorReady(SdkWrapperForNativeCode* wrapper, uint monitorId)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			return library.MonitoringLib.MonitorIsReady(monitorId);
		}
		return false;
	}

	internal static unsafe double GetMonitorValue(SdkWrapperForNativeCode* wrapper, uint monitorId)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			// The SDK value is a decimal, and converting it to double can round values with more
			// significant digits than a double holds. The 0 fallback cannot be told apart from a
			// real zero reading.
			return decimal.ToDouble(library.MonitoringLib.GetValue(monitorId));
		}
		return 0d;
	}

	internal static unsafe uint GetPhysicalCoreCount(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			// decimal.ToUInt32 truncates toward zero and throws OverflowException if the result
			// falls outside the uint range.
			return decimal.ToUInt32(library.SystemInfoLib.Processor.GetPhysicalCpuCoreCount());
		}
		// The fallback is 1, not 0, so a caller that divides by the count or sizes per-core
		// storage from it still gets a nonzero value.
		return 1u;
	}

	internal static unsafe uint GetLogicalCoreCount(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			return decimal.ToUInt32(library.SystemInfoLib.Processor.GetLogicalCpuCoreCount());
		}
		// Same truncation and overflow rule, and the same nonzero fallback, as
		// GetPhysicalCoreCount.
		return 1u;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsSystemUnlocked(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			return library.SystemInfoLib.Processor.IsSystemUnlocked();
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsOverclockSupported(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			return library.SystemInfoLib.Processor.IsOverclockSupported();
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsTurboBoostEnabled(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			return library.SystemInfoLib.Processor.IsTurboBoostTechnologyEnabled();
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsEistEnabled(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			return library.SystemInfoLib.Processor.IsEistIsEnabled();
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsTurboEnabled(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			return library.SystemInfoLib.Processor.IsTurboEnabled();
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsFivrSupported(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			return library.SystemInfoLib.Processor.IsFIVRSupported();
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsEistCapable(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			return library.SystemInfoLib.Processor.IsEistIsCapable();
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsCoreOcEnabled(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			return library.SystemInfoLib.Processor.IsProcessorIACoreOCEnabled();
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsUnderVoltProtectionEnabled(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			return library.SystemInfoLib.Processor.IsUnderVoltProtectionEnabled();
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsWatchdogRunning(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			// The watchdog queries go through SystemInfoLib.WatchdogTimer. With no handle,
			// HasWatchdogFailed reports false, which reads the same as "no failure".
			return library.SystemInfoLib.WatchdogTimer.IsWatchdogTimerRunning();
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsWatchdogPresent(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			return library.SystemInfoLib.WatchdogTimer.IsWatchdogTimerPresent();
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasWatchdogFailed(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			return library.SystemInfoLib.WatchdogTimer.HasWatchdogTimerFailed();
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsCoreTunable(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			return library.TuningLib.IsProcessorCoreTunable();
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsSpeedOptimizerSupported(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			return library.TuningLib.IsIntelSpeedOptimizerSupported();
		}
		return false;
	}

	internal static unsafe int GetSpeedOptimizerState(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			// The SDK's state value passes through unchanged. Only the missing-handle case is
			// mapped to -1.
			return library.TuningLib.GetSpeedOptimizerState();
		}
		return -1;
	}

	internal static unsafe int SetSpeedOptimizerState(SdkWrapperForNativeCode* wrapper, [MarshalAs(UnmanagedType.U1)] bool updateState)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			// The SDK result from the update passes through as is, and -1 is returned only when
			// there is no handle.
			return library.TuningLib.UpdateSpeedOptimizerState(updateState);
		}
		return -1;
	}

	/// <summary>
	/// Returns 0 both when the handle is null and when GetControl returns null for the id, so a 0
	/// result is ambiguous.
	/// </summary>
	internal static unsafe double GetControlBootValue(SdkWrapperForNativeCode* wrapper, uint controlId)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			ClientTuningControl control = library.TuningLib.GetControl(controlId);
			if (control != null)
			{
				// BootValue is read here, while GetControlActiveValue reads ActiveValue. The two
				// methods are otherwise identical.
				return decimal.ToDouble(control.BootValue);
			}
		}
		return 0d;
	}

	internal static unsafe double GetControlActiveValue(SdkWrapperForNativeCode* wrapper, uint controlId)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			ClientTuningControl control = library.TuningLib.GetControl(controlId);
			if (control != null)
			{
				return decimal.ToDouble(control.ActiveValue);
			}
		}
		return 0d;
	}

	/// <summary>
	/// Adds a fixed offset chosen by index range. For example, 0→29 and 3→32; 4→42 and 5→43; 6→96
	/// and 7→97; 8→107 and 9→108; 10→218 and 23→231; 24→4000. Negative indices fall into the first
	/// branch: -1 gives 28, and -30 wraps through the uint cast to 4294967295.
	/// </summary>
	internal static uint GetCoreApicId(int coreIndex)
	{
		if (coreIndex < 4)
		{
			return (uint)(coreIndex + 29);
		}
		else if (coreIndex < 6)
		{
			return (uint)(coreIndex + 38);
		}
		else if (coreIndex < 8)
		{
			return (uint)(coreIndex + 90);
		}
		else if (coreIndex < 10)
		{
			return (uint)(coreIndex + 99);
		}
		else if (coreIndex < 24)
		{
			return (uint)(coreIndex + 208);
		}
		else
		{
			return (uint)(coreIndex + 3976);
		}
	}

	/// <summary>
	/// Uses two ranges. Index 0 gives 116, 23 gives 139, and 24 gives 1000. Negative indices below
	/// -116 wrap through the unchecked uint cast.
	/// </summary>
	internal static uint GetCoreSecondaryId(int coreIndex)
	{
		if (coreIndex < 24)
		{
			return (uint)(coreIndex + 116);
		}
		else
		{
			return (uint)(coreIndex + 976);
		}
	}

	/// <summary>
	/// When the handle is null this returns silently, so the caller gets no sign that tuning was
	/// not restarted.
	/// </summary>
	internal static unsafe void RestartTuning(SdkWrapperForNativeCode* wrapper)
	{
		IntelOverclockingLibrary library = IntelOverclockingInterfaceHelper.GetGlobalOcLibraryHandle();
		if (library != null)
		{
			library.TuningLib.Restart();
		}
	}
}
