using System;
using System.Runtime.InteropServices;
using Intel.Overclocking.SDK;
using Intel.Overclocking.SDK.Tuning;
using SdkWrapperLibrary;
using Xunit;

// Every test swaps the stand-in's one static handle.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class Module1Tests : IDisposable
{
	/// <summary>
	/// A named delegate is needed because pointer types cannot be generic type arguments, so
	/// Func&lt;SdkWrapperForNativeCode*, bool&gt; is not allowed.
	/// </summary>
	private delegate bool Check(SdkWrapperForNativeCode* wrapper);

	// The bool checks, each with the one SDK flag that must turn it true.
	private static readonly (Check check, Action<IntelOverclockingLibrary> set)[] stateChecks =
	{
		(Module1.IsSystemUnlocked, l => l.SystemInfoLib.Processor.SystemUnlocked = true),
		(Module1.IsOverclockSupported, l => l.SystemInfoLib.Processor.OverclockSupported = true),
		(Module1.IsTurboBoostEnabled, l => l.SystemInfoLib.Processor.TurboBoostTechnologyEnabled = true),
		(Module1.IsEistEnabled, l => l.SystemInfoLib.Processor.EistEnabled = true),
		(Module1.IsTurboEnabled, l => l.SystemInfoLib.Processor.TurboEnabled = true),
		(Module1.IsFivrSupported, l => l.SystemInfoLib.Processor.FivrSupported = true),
		(Module1.IsEistCapable, l => l.SystemInfoLib.Processor.EistCapable = true),
		(Module1.IsCoreOcEnabled, l => l.SystemInfoLib.Processor.IACoreOcEnabled = true),
		(Module1.IsUnderVoltProtectionEnabled, l => l.SystemInfoLib.Processor.UnderVoltProtectionEnabled = true),
		(Module1.IsWatchdogRunning, l => l.SystemInfoLib.WatchdogTimer.Running = true),
		(Module1.IsWatchdogPresent, l => l.SystemInfoLib.WatchdogTimer.Present = true),
		(Module1.HasWatchdogFailed, l => l.SystemInfoLib.WatchdogTimer.Failed = true),
		(Module1.IsCoreTunable, l => l.TuningLib.CoreTunable = true),
		(Module1.IsSpeedOptimizerSupported, l => l.TuningLib.SpeedOptimizerSupported = true),
	};

	private readonly IntelOverclockingLibrary library = new IntelOverclockingLibrary();
	/// <summary>
	/// One byte matches the struct's single byte field; NativeMemory.Alloc does not zero it, so the
	/// flag has a defined value only once ConstructSdkWrapper has run.
	/// </summary>
	private readonly SdkWrapperForNativeCode* wrapper = (SdkWrapperForNativeCode*)NativeMemory.Alloc(1);

	public Module1Tests()
	{
		// The library is installed before the wrapper is constructed, so every call in a test
		// reaches this library unless the test replaces the handle.
		IntelOverclockingInterfaceHelper.GlobalLibrary = library;
		Module1.ConstructSdkWrapper(wrapper);
	}

	public void Dispose()
	{
		Module1.DestroySdkWrapper(wrapper);
		NativeMemory.Free(wrapper);
	}

	[Fact]
	public void LifecycleInitializesOnce()
	{
		// The flag is set to 1 first, so the assertions below prove that ConstructSdkWrapper
		// clears it rather than finding it already 0.
		wrapper->Initialized = 1;
		Assert.True(Module1.ConstructSdkWrapper(wrapper) == wrapper);
		Assert.Equal(0, wrapper->Initialized);
		Module1.InitializeOverclockingLibrary(wrapper);
		Assert.Equal(1, wrapper->Initialized);
		Assert.True(library.MonitoringLib.Running);
		// With Running cleared, a second initialize that called the SDK again would turn it back
		// on; since it stays false, the set flag must skip the call.
		library.MonitoringLib.Running = false;
		Module1.InitializeOverclockingLibrary(wrapper);
		Assert.False(library.MonitoringLib.Running);
	}

	[Fact]
	public void PlatformCheckReadsTheSdk()
	{
		library.PlatformCompatible = true;
		Assert.True(Module1.IsPlatformCompatible(wrapper));
	}

	[Fact]
	public void MonitoringReadsInitializedMonitors()
	{
		// The value exists before initialize, but readiness also needs monitoring to run, which
		// only Initialize turns on; id 8 has no value and stays not ready.
		library.MonitoringLib.Values[7] = 42.5m;
		Module1.InitializeOverclockingLibrary(wrapper);
		Assert.True(Module1.IsMonitoringRunning(wrapper));
		Assert.True(Module1.IsMonitorReady(wrapper, 7));
		Assert.False(Module1.IsMonitorReady(wrapper, 8));
		Assert.Equal(42.5d, Module1.GetMonitorValue(wrapper, 7));
	}

	[Fact]
	public void CoreCountsReadTheSdk()
	{
		library.SystemInfoLib.Processor.PhysicalCoreCount = 8;
		library.SystemInfoLib.Processor.LogicalCoreCount = 16;
		Assert.Equal(8u, Module1.GetPhysicalCoreCount(wrapper));
		Assert.Equal(16u, Module1.GetLogicalCoreCount(wrapper));
	}

	// Processor state, watchdog and core tuning checks: each flag is set alone, and only its own check
	// may answer true.
	[Fact]
	public void EachStateCheckReadsItsOwnSdkCall()
	{
		for (int set = 0; set < stateChecks.Length; set++)
		{
			// A fresh library per row leaves every other flag false, so a check that reads the
			// wrong flag fails in some row.
			IntelOverclockingInterfaceHelper.GlobalLibrary = new IntelOverclockingLibrary();
			stateChecks[set].set(IntelOverclockingInterfaceHelper.GlobalLibrary);
			for (int read = 0; read < stateChecks.Length; read++)
			{
				Assert.True(stateChecks[read].check(wrapper) == (read == set), $"row {set} set, row {read} read");
			}
		}
	}

	[Fact]
	public void SpeedOptimizerIsSetAndReadBack()
	{
		Assert.Equal(0, Module1.SetSpeedOptimizerState(wrapper, true));
		Assert.Equal(1, Module1.GetSpeedOptimizerState(wrapper));
	}

	[Fact]
	public void ControlValuesReadTheControlOrZero()
	{
		library.TuningLib.Controls[29] = new ClientTuningControl { BootValue = 1.25m, ActiveValue = 1.5m };
		Assert.Equal(1.25d, Module1.GetControlBootValue(wrapper, 29));
		Assert.Equal(1.5d, Module1.GetControlActiveValue(wrapper, 29));
		// Id 30 has no control, so both values read 0 instead of failing.
		Assert.Equal(0d, Module1.GetControlBootValue(wrapper, 30));
		Assert.Equal(0d, Module1.GetControlActiveValue(wrapper, 30));
	}

	/// <summary>
	/// The rows sit at the edges where the ids jump, such as core 3 giving 32 and core 4 giving 42;
	/// -1 and 24 lie outside the listed cores and are still expected to map to the values shown.
	/// </summary>
	[Theory]
	[InlineData(-1, 28u, 115u)]
	[InlineData(0, 29u, 116u)]
	[InlineData(3, 32u, 119u)]
	[InlineData(4, 42u, 120u)]
	[InlineData(5, 43u, 121u)]
	[InlineData(6, 96u, 122u)]
	[InlineData(7, 97u, 123u)]
	[InlineData(8, 107u, 124u)]
	[InlineData(9, 108u, 125u)]
	[InlineData(10, 218u, 126u)]
	[InlineData(23, 231u, 139u)]
	[InlineData(24, 4000u, 1000u)]
	public void CoreIdsFollowTheirRanges(int coreIndex, uint apicId, uint secondaryId)
	{
		Assert.Equal(apicId, Module1.GetCoreApicId(coreIndex));
		Assert.Equal(secondaryId, Module1.GetCoreSecondaryId(coreIndex));
	}

	[Fact]
	public void RestartSetsActiveValuesBackToBoot()
	{
		// 116 is core 0's secondary id in the rows above; the restart copies each control's boot
		// value over its active value.
		library.TuningLib.Controls[116] = new ClientTuningControl { BootValue = 0.25m, ActiveValue = 0.5m };
		Module1.RestartTuning(wrapper);
		Assert.Equal(0.25d, Module1.GetControlActiveValue(wrapper, 116));
	}

	[Fact]
	public void EveryCallFallsBackWithoutHandle()
	{
		IntelOverclockingInterfaceHelper.GlobalLibrary = null;
		Module1.InitializeOverclockingLibrary(wrapper);
		Assert.Equal(0, wrapper->Initialized);
		Assert.False(Module1.IsPlatformCompatible(wrapper));
		Assert.False(Module1.IsMonitoringRunning(wrapper));
		Assert.False(Module1.IsMonitorReady(wrapper, 1));
		Assert.Equal(0d, Module1.GetMonitorValue(wrapper, 1));
		// Core counts fall back to 1, not 0, while the other values fall back to false, 0 or -1.
		Assert.Equal(1u, Module1.GetPhysicalCoreCount(wrapper));
		Assert.Equal(1u, Module1.GetLogicalCoreCount(wrapper));
		foreach ((Check check, Action<IntelOverclockingLibrary> set) row in stateChecks)
		{
			Assert.False(row.check(wrapper));
		}
		Assert.Equal(-1, Module1.GetSpeedOptimizerState(wrapper));
		Assert.Equal(-1, Module1.SetSpeedOptimizerState(wrapper, true));
		Assert.Equal(0d, Module1.GetControlBootValue(wrapper, 29));
		Assert.Equal(0d, Module1.GetControlActiveValue(wrapper, 29));
		// The only check here is that this returns without throwing.
		Module1.RestartTuning(wrapper);

		// The flag stayed 0, so a later call with a handle does initialize.
		IntelOverclockingInterfaceHelper.GlobalLibrary = library;
		Module1.InitializeOverclockingLibrary(wrapper);
		Assert.Equal(1, wrapper->Initialized);
		Assert.True(library.MonitoringLib.Running);
	}

	[Fact]
	public void NegativeCoreCountOverflows()
	{
		// A negative count is expected to throw OverflowException rather than wrap to a large
		// uint.
		library.SystemInfoLib.Processor.PhysicalCoreCount = -1;
		library.SystemInfoLib.Processor.LogicalCoreCount = -1;
		Assert.Throws<OverflowException>(() => Module1.GetPhysicalCoreCount(wrapper));
		Assert.Throws<OverflowException>(() => Module1.GetLogicalCoreCount(wrapper));
	}
}
