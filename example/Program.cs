// Plays the native caller, which is not part of this project: it asks every call once without a
// library handle, to show the fallbacks, and once with the stand-in's simulated processor.
using System;
using Intel.Overclocking.SDK;
using Intel.Overclocking.SDK.Tuning;
using SdkWrapperLibrary;

unsafe
{
	// The wrapper is a stack local, so the pointer below is valid only inside this block;
	// DestroySdkWrapper runs before the block ends.
	SdkWrapperForNativeCode storage;
	// ConstructSdkWrapper hands back the pointer it was given and clears the initialized flag, as
	// the tests check, so both passes share this one wrapper.
	SdkWrapperForNativeCode* wrapper = Module1.ConstructSdkWrapper(&storage);
	Console.WriteLine("-- no library handle");
	// GlobalLibrary is still null here, so every call takes its fallback: the tests expect false,
	// 0, a core count of 1 and -1 for the speed optimizer state.
	AskEveryCall(wrapper);

	IntelOverclockingLibrary library = new IntelOverclockingLibrary();
	library.PlatformCompatible = true;
	// Only monitors 1 and 2 get values, matching the two ids AskEveryCall reads.
	library.MonitoringLib.Values[1] = 45.5m;
	library.MonitoringLib.Values[2] = 1.125m;
	library.SystemInfoLib.Processor.PhysicalCoreCount = 8;
	library.SystemInfoLib.Processor.LogicalCoreCount = 16;
	library.SystemInfoLib.Processor.OverclockSupported = true;
	library.SystemInfoLib.Processor.TurboEnabled = true;
	library.SystemInfoLib.Processor.EistCapable = true;
	library.SystemInfoLib.WatchdogTimer.Present = true;
	library.TuningLib.CoreTunable = true;
	library.TuningLib.SpeedOptimizerSupported = true;
	// Controls are keyed by the ids Module1 derives from each core index, so AskEveryCall's
	// lookups with the same ids find them; in the tests' rows core 0 maps to 29 and 116.
	for (int core = 0; core < 2; core++)
	{
		// Core 0 reads boot 42 and active 50, and core 1 reads boot 43 and active 51; boot and
		// active differ so that RestartTuning's effect shows.
		library.TuningLib.Controls[Module1.GetCoreApicId(core)] = new ClientTuningControl { BootValue = 42m + core, ActiveValue = 50m + core };
		library.TuningLib.Controls[Module1.GetCoreSecondaryId(core)] = new ClientTuningControl { BootValue = 0.25m, ActiveValue = 0.5m };
	}
	// The handle is installed only now; the first pass left the wrapper's flag at 0, so the next
	// InitializeOverclockingLibrary does initialize.
	IntelOverclockingInterfaceHelper.GlobalLibrary = library;
	Console.WriteLine("-- simulated processor");
	AskEveryCall(wrapper);

	Module1.DestroySdkWrapper(wrapper);
}

static unsafe void AskEveryCall(SdkWrapperForNativeCode* wrapper)
{
	Module1.InitializeOverclockingLibrary(wrapper);
	Console.WriteLine($"InitializeOverclockingLibrary: initialized {wrapper->Initialized}");
	Console.WriteLine($"IsPlatformCompatible: {Module1.IsPlatformCompatible(wrapper)}");
	Console.WriteLine($"IsMonitoringRunning: {Module1.IsMonitoringRunning(wrapper)}");
	Console.WriteLine($"IsMonitorReady(1): {Module1.IsMonitorReady(wrapper, 1)}");
	Console.WriteLine($"GetMonitorValue(1): {Module1.GetMonitorValue(wrapper, 1)}");
	Console.WriteLine($"GetMonitorValue(2): {Module1.GetMonitorValue(wrapper, 2)}");
	Console.WriteLine($"GetPhysicalCoreCount: {Module1.GetPhysicalCoreCount(wrapper)}");
	Console.WriteLine($"GetLogicalCoreCount: {Module1.GetLogicalCoreCount(wrapper)}");
	Console.WriteLine($"IsSystemUnlocked: {Module1.IsSystemUnlocked(wrapper)}");
	Console.WriteLine($"IsOverclockSupported: {Module1.IsOverclockSupported(wrapper)}");
	Console.WriteLine($"IsTurboBoostEnabled: {Module1.IsTurboBoostEnabled(wrapper)}");
	Console.WriteLine($"IsEistEnabled: {Module1.IsEistEnabled(wrapper)}");
	Console.WriteLine($"IsTurboEnabled: {Module1.IsTurboEnabled(wrapper)}");
	Console.WriteLine($"IsFivrSupported: {Module1.IsFivrSupported(wrapper)}");
	Console.WriteLine($"IsEistCapable: {Module1.IsEistCapable(wrapper)}");
	Console.WriteLine($"IsCoreOcEnabled: {Module1.IsCoreOcEnabled(wrapper)}");
	Console.WriteLine($"IsUnderVoltProtectionEnabled: {Module1.IsUnderVoltProtectionEnabled(wrapper)}");
	Console.WriteLine($"IsWatchdogRunning: {Module1.IsWatchdogRunning(wrapper)}");
	Console.WriteLine($"IsWatchdogPresent: {Module1.IsWatchdogPresent(wrapper)}");
	Console.WriteLine($"HasWatchdogFailed: {Module1.HasWatchdogFailed(wrapper)}");
	Console.WriteLine($"IsCoreTunable: {Module1.IsCoreTunable(wrapper)}");
	Console.WriteLine($"IsSpeedOptimizerSupported: {Module1.IsSpeedOptimizerSupported(wrapper)}");
	// The set comes before the get, so the get reads back 1 with the simulated processor and -1
	// without a handle.
	Console.WriteLine($"SetSpeedOptimizerState(true): {Module1.SetSpeedOptimizerState(wrapper, true)}");
	Console.WriteLine($"GetSpeedOptimizerState: {Module1.GetSpeedOptimizerState(wrapper)}");
	for (int core = 0; core < 2; core++)
	{
		uint apicId = Module1.GetCoreApicId(core);
		uint secondaryId = Module1.GetCoreSecondaryId(core);
		Console.WriteLine($"GetCoreApicId({core}): {apicId}");
		Console.WriteLine($"GetControlBootValue({apicId}): {Module1.GetControlBootValue(wrapper, apicId)}");
		Console.WriteLine($"GetControlActiveValue({apicId}): {Module1.GetControlActiveValue(wrapper, apicId)}");
		Console.WriteLine($"GetCoreSecondaryId({core}): {secondaryId}");
		Console.WriteLine($"GetControlBootValue({secondaryId}): {Module1.GetControlBootValue(wrapper, secondaryId)}");
		Console.WriteLine($"GetControlActiveValue({secondaryId}): {Module1.GetControlActiveValue(wrapper, secondaryId)}");
	}
	Module1.RestartTuning(wrapper);
	// 29 is core 0's apic id, so after the restart it reads its boot value 42 instead of 50;
	// without a handle it reads 0.
	Console.WriteLine($"GetControlActiveValue(29) after RestartTuning: {Module1.GetControlActiveValue(wrapper, 29)}");
}
