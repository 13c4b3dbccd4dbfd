// Stand-in for the processor overclocking SDK. The real SDK drives the processor through a driver
// that these machines lack, so this plays a simulated processor instead: every answer comes from the
// public state that the host's side sets, and only the members that Module1 calls exist.
using System.Collections.Generic;

namespace Intel.Overclocking.SDK
{
	public static class IntelOverclockingInterfaceHelper
	{
		/// <summary>
		/// Null until the host's side sets a library, as when no SDK is installed.
		/// </summary>
		public static IntelOverclockingLibrary GlobalLibrary;

		public static IntelOverclockingLibrary GetGlobalOcLibraryHandle()
		{
			return GlobalLibrary;
		}
	}

	public class IntelOverclockingLibrary
	{
		public bool PlatformCompatible;
		public readonly MonitoringLibrary MonitoringLib = new MonitoringLibrary();
		public readonly SystemInfoLibrary SystemInfoLib = new SystemInfoLibrary();
		public readonly TuningLibrary TuningLib = new TuningLibrary();

		public void Initialize()
		{
			MonitoringLib.Running = true;
		}

		public bool PlatformCompatibilityCheck()
		{
			return PlatformCompatible;
		}
	}

	public class MonitoringLibrary
	{
		public bool Running;
		public readonly Dictionary<uint, decimal> Values = new Dictionary<uint, decimal>();

		public bool IsRunning()
		{
			return Running;
		}

		public bool MonitorIsReady(uint monitorId)
		{
			return Running && Values.ContainsKey(monitorId);
		}

		public decimal GetValue(uint monitorId)
		{
			return Values.TryGetValue(monitorId, out decimal value) ? value : 0m;
		}
	}

	public class SystemInfoLibrary
	{
		public readonly ProcessorInfo Processor = new ProcessorInfo();
		public readonly WatchdogTimerInfo WatchdogTimer = new WatchdogTimerInfo();
	}

	public class ProcessorInfo
	{
		public int PhysicalCoreCount;
		public int LogicalCoreCount;
		public bool SystemUnlocked;
		public bool OverclockSupported;
		public bool TurboBoostTechnologyEnabled;
		public bool EistEnabled;
		public bool TurboEnabled;
		public bool FivrSupported;
		public bool EistCapable;
		public bool IACoreOcEnabled;
		public bool UnderVoltProtectionEnabled;

		public int GetPhysicalCpuCoreCount()
		{
			return PhysicalCoreCount;
		}

		public int GetLogicalCpuCoreCount()
		{
			return LogicalCoreCount;
		}

		public bool IsSystemUnlocked()
		{
			return SystemUnlocked;
		}

		public bool IsOverclockSupported()
		{
			return OverclockSupported;
		}

		public bool IsTurboBoostTechnologyEnabled()
		{
			return TurboBoostTechnologyEnabled;
		}

		public bool IsEistIsEnabled()
		{
			return EistEnabled;
		}

		public bool IsTurboEnabled()
		{
			return TurboEnabled;
		}

		public bool IsFIVRSupported()
		{
			return FivrSupported;
		}

		public bool IsEistIsCapable()
		{
			return EistCapable;
		}

		public bool IsProcessorIACoreOCEnabled()
		{
			return IACoreOcEnabled;
		}

		public bool IsUnderVoltProtectionEnabled()
		{
			return UnderVoltProtectionEnabled;
		}
	}

	public class WatchdogTimerInfo
	{
		public bool Running;
		public bool Present;
		public bool Failed;

		public bool IsWatchdogTimerRunning()
		{
			return Running;
		}

		public bool IsWatchdogTimerPresent()
		{
			return Present;
		}

		public bool HasWatchdogTimerFailed()
		{
			return Failed;
		}
	}

	public class TuningLibrary
	{
		public bool CoreTunable;
		public bool SpeedOptimizerSupported;
		public int SpeedOptimizerState;
		public readonly Dictionary<uint, Tuning.ClientTuningControl> Controls = new Dictionary<uint, Tuning.ClientTuningControl>();

		public bool IsProcessorCoreTunable()
		{
			return CoreTunable;
		}

		public bool IsIntelSpeedOptimizerSupported()
		{
			return SpeedOptimizerSupported;
		}

		public int GetSpeedOptimizerState()
		{
			return SpeedOptimizerState;
		}

		public int UpdateSpeedOptimizerState(bool updateState)
		{
			SpeedOptimizerState = updateState ? 1 : 0;
			return 0;
		}

		public Tuning.ClientTuningControl GetControl(uint controlId)
		{
			return Controls.TryGetValue(controlId, out Tuning.ClientTuningControl control) ? control : null;
		}

		public void Restart()
		{
			foreach (Tuning.ClientTuningControl control in Controls.Values)
			{
				control.ActiveValue = control.BootValue;
			}
		}
	}
}

namespace Intel.Overclocking.SDK.Tuning
{
	public class ClientTuningControl
	{
		public decimal BootValue;
		public decimal ActiveValue;
	}
}
