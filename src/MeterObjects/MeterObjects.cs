/*
 * Builds a fixed tree of BACnet object wrappers for a meter, with one class for each object kind:
 * accumulators, analog inputs, analog values and binary inputs. Every wrapper is created in a
 * constructor with a fixed instance number. The nested group classes give their members numbers by
 * adding fixed offsets to a base, so one base number places a whole block. Three-entry Phase
 * arrays repeat the same layout for each phase, at bases a thousand apart. Each group takes its
 * Reliability from its first member.
 */
using System;
using Brinonix;
using Brinonix.BACnet;

namespace MeterObjects
{
	///////////////////////////////////////////////////////////////////////
	// Accumulators
	///////////////////////////////////////////////////////////////////////
public class Accumulators
{
  /// <summary>
  /// The pulse-input accumulators sit at 210 and 220. These are below the 700-range energy blocks
  /// and the 1700/2700/3700 phase blocks, so they cannot collide with them.
  /// </summary>
  public readonly Accumulator PulseInput1;
  public readonly Accumulator PulseInput2;
  /// <summary>
  /// Only the real-energy groups use NetGroup, which adds a Net accumulator at base+6. The reactive
  /// and apparent groups use NormalGroup and stop at base+4.
  /// </summary>
  public readonly NetGroup TotalRealEnergy;
  public readonly NormalGroup SystemRealEnergy;
  public readonly NormalGroup TotalReactiveEnergy;
  public readonly NormalGroup TotalApparentEnergy;
  /// <summary>
  /// Indexed 0 to 2, one entry per phase. The constructor gives Phase[i] the base 1700 + 1000*i.
  /// </summary>
  public readonly PhaseGroup[] Phase;
  
  /// <summary>
  /// Each group spreads its members over its base and the following even offsets, so the bases must
  /// stay far enough apart to keep blocks from overlapping. TotalRealEnergy uses 700 to 706,
  /// SystemRealEnergy 720 to 724, TotalReactiveEnergy 740 to 744 and TotalApparentEnergy 760 to
  /// 764. The AnalogInputs energy groups use the same numbers, but there they are built as
  /// AnalogInput objects rather than Accumulator objects.
  /// </summary>
  public Accumulators()
  {
    PulseInput1 = new Accumulator(210, false);
    PulseInput2 = new Accumulator(220, false);
    TotalRealEnergy = new NetGroup(700);
    SystemRealEnergy = new NormalGroup(720);
    TotalReactiveEnergy = new NormalGroup(740);
    TotalApparentEnergy = new NormalGroup(760);
    
    // Example: Phase[1] gets base 2700. Its RealEnergy then occupies 2700, 2702, 2704 and 2706,
    // its ReactiveEnergy 2740 to 2744 and its ApparentEnergy 2760 to 2764. These match the
    // AnalogInputs phase blocks at 2000 + 700, 740 and 760.
    Phase = 
      new PhaseGroup[3] { new PhaseGroup(1700), new PhaseGroup(2700), new PhaseGroup(3700) };
  }
  
  ///////////////////////////////////////////////////////////////////////
  // Accumulators.PhaseGroup
  ///////////////////////////////////////////////////////////////////////
  public class PhaseGroup
  {
    public readonly NetGroup RealEnergy;
    public readonly NormalGroup ReactiveEnergy;
    public readonly NormalGroup ApparentEnergy;
    
    /// <summary>
    /// Lays out one phase's energy accumulators as three blocks at base, base+40 and base+60. The
    /// 40-number gap is wider than the base to base+6 span of the net block, so RealEnergy cannot
    /// run into ReactiveEnergy.
    /// </summary>
    public PhaseGroup(UInt32 baseInstance)
    {
      RealEnergy = new NetGroup(baseInstance);
      ReactiveEnergy = new NormalGroup(baseInstance+40);
      ApparentEnergy = new NormalGroup(baseInstance+60);
    }
  }
  
  ///////////////////////////////////////////////////////////////////////
  // Accumulators.NormalGroup
  ///////////////////////////////////////////////////////////////////////
  public class NormalGroup
  {
    /// <summary>
    /// Assigned from Total.Reliability in the constructor. Reading it gives the Total object's
    /// property, not a value combined from Import and Export.
    /// </summary>
    public readonly BACnetProperty Reliability;
    public readonly Accumulator Total;
    public readonly Accumulator Import;
    public readonly Accumulator Export;

    /// <summary>
    /// Members sit at base, base+2 and base+4, so base 720 gives Total 720, Import 722 and Export
    /// 724. Total has to be constructed before Reliability is read from it, and the statement order
    /// ensures this.
    /// </summary>
    public NormalGroup(UInt32 baseInstance)
    {
      Total = new Accumulator(baseInstance, false);
      Reliability = Total.Reliability;
      Import = new Accumulator(baseInstance + 2, false);
      Export = new Accumulator(baseInstance + 4, false);
    }
  }
  
  ///////////////////////////////////////////////////////////////////////
  // Accumulators.NetGroup
  ///////////////////////////////////////////////////////////////////////
  public class NetGroup
  {
    /// <summary>
    /// This is the Total accumulator's Reliability property, borrowed in the same way as in
    /// NormalGroup.
    /// </summary>
    public readonly BACnetProperty Reliability;
    public readonly Accumulator Total;
    public readonly Accumulator Import;
    public readonly Accumulator Export;
    public readonly Accumulator Net;
    
    /// <summary>
    /// Adds a fourth member, Net, at base+6, so a NetGroup spans base to base+6. For base 700 that
    /// is 700, 702, 704 and 706.
    /// </summary>
    public NetGroup(UInt32 baseInstance)
    {
      Total = new Accumulator(baseInstance, false);
      Reliability = Total.Reliability;
      Import = new Accumulator(baseInstance+2, false);
      Export = new Accumulator(baseInstance+4, false);
      Net = new Accumulator(baseInstance+6, false);
    }
  }
}

	///////////////////////////////////////////////////////////////////////
	// AnalogInputs
	///////////////////////////////////////////////////////////////////////
public class AnalogInputs
{
	/// <summary>
	/// These three sit at 304, 306 and 308, just below the Temperature block that starts at 310.
	/// All three are created with the hidden flag set.
	/// </summary>
	public readonly AnalogInput OverallMinimumTemperature;
	public readonly AnalogInput OverallMaximumTemperature;
	public readonly AnalogInput OverallAverageTemperature;
	
  public readonly NormalGroup Temperature;
  public readonly NormalGroup PowerSupplyVoltage;
  public readonly NormalGroup SystemVoltage;
  public readonly NormalGroup LineFrequency;
  
  public readonly NormalGroup PhaseAverageRmsVoltage;
  public readonly NormalGroup PhaseToPhaseAverageRmsVoltage;
  public readonly NormalGroup PhaseAverageRmsCurrent;
  public readonly NormalGroup PhaseAverageCurrentAngle;
  public readonly NormalGroup SystemPowerFactor;
  
  public readonly NormalGroup TotalRealPower;
  public readonly NormalGroup PhaseAverageRealPower;
  /// <summary>
  /// This is the only top-level PowerGroup, so its block runs from 620 to 632 instead of ending at
  /// base+8 like the NormalGroups.
  /// </summary>
  public readonly PowerGroup NetRealPower;
  public readonly NormalGroup TotalReactivePower;
  public readonly NormalGroup PhaseAverageReactivePower;
  public readonly NormalGroup TotalApparentPower;
  public readonly NormalGroup PhaseAverageApparentPower;

  /// <summary>
  /// TotalRealEnergy is the only top-level group using EnergyGroup2, so it alone has a Net member,
  /// at 706.
  /// </summary>
  public readonly EnergyGroup2 TotalRealEnergy;
  public readonly EnergyGroup SystemRealEnergy;
  public readonly EnergyGroup TotalReactiveEnergy;
  public readonly EnergyGroup TotalApparentEnergy;
  
  public readonly DemandGroup DemandTotalRealPower;
  public readonly DemandGroup DemandNetRealPower;
  public readonly DemandGroup DemandTotalReactivePower;
  public readonly DemandGroup DemandTotalApparentPower;
  
  /// <summary>
  /// Three phases at bases 1000, 2000 and 3000. Each PhaseGroup adds offsets from 230 to 866 to its
  /// base, so no phase block reaches the next thousand.
  /// </summary>
  public readonly PhaseGroup[] Phase;
  
  /// <summary>
  /// The bases are chosen so that each group's span ends below the next base. A NormalGroup spans
  /// base to base+8, a PowerGroup base to base+12, an EnergyGroup base to base+4, and an
  /// EnergyGroup2 or DemandGroup base to base+6. For example, NetRealPower at 620 ends at 632,
  /// before TotalReactivePower at 640. If you change one base, check it against its neighbours.
  /// </summary>
  public AnalogInputs()
  {
  	// Passed only to the three overall temperature inputs and to SystemVoltage. Every other group
  	// here takes the constructors' default of false.
  	bool hidden = true;
  	
  	OverallMinimumTemperature = new AnalogInput(304, hidden);
  	OverallMaximumTemperature = new AnalogInput(306, hidden);
  	OverallAverageTemperature = new AnalogInput(308, hidden);
  	
    Temperature = new NormalGroup(310);
    PowerSupplyVoltage = new NormalGroup(380);
    // This is the only group in this constructor given the hidden argument, so all five of its
    // members, 390 to 398, are created hidden.
    SystemVoltage = new NormalGroup(390,hidden);
    LineFrequency = new NormalGroup(410);
    
    PhaseAverageRmsVoltage = new NormalGroup(420);
    PhaseToPhaseAverageRmsVoltage = new NormalGroup(450);
    PhaseAverageRmsCurrent = new NormalGroup(520);
    PhaseAverageCurrentAngle = new NormalGroup(540);
    SystemPowerFactor = new NormalGroup(550);
    
    TotalRealPower = new NormalGroup(600);
    PhaseAverageRealPower = new NormalGroup(610);
    NetRealPower = new PowerGroup(620);
    TotalReactivePower = new NormalGroup(640);
    PhaseAverageReactivePower = new NormalGroup(650);
    TotalApparentPower = new NormalGroup(660);
    PhaseAverageApparentPower = new NormalGroup(670);

    TotalRealEnergy = new EnergyGroup2(700);
    SystemRealEnergy = new EnergyGroup(720);
    TotalReactiveEnergy = new EnergyGroup(740);
    TotalApparentEnergy = new EnergyGroup(760);

    DemandTotalRealPower = new DemandGroup(800);
    DemandNetRealPower = new DemandGroup(820);
    DemandTotalReactivePower = new DemandGroup(840);
    DemandTotalApparentPower = new DemandGroup(860);

    Phase =
      new PhaseGroup[3] { new PhaseGroup(1000), new PhaseGroup(2000), new PhaseGroup(3000) };
  }

  ///////////////////////////////////////////////////////////////////////
  // AnalogInputs.DemandGroup
  ///////////////////////////////////////////////////////////////////////
  public class DemandGroup
  {
    public readonly BACnetProperty Reliability;
    /// <summary>
    /// This member holds the base instance and supplies the group's Reliability. Despite its name,
    /// it is an AnalogInput, not an Accumulator object.
    /// </summary>
    public readonly AnalogInput Accumulator;
    public readonly AnalogInput Previous;
    public readonly AnalogInput Minimum;
    public readonly AnalogInput Maximum;
    
    /// <summary>
    /// Demand members sit at base, base+2, base+4 and base+6, so base 820 gives 820, 822, 824 and
    /// 826. The optional flag is passed to all four alike.
    /// </summary>
    public DemandGroup(UInt32 baseInstance, bool hidden = false)
    {
      Accumulator = new AnalogInput(baseInstance, hidden);
      Reliability = Accumulator.Reliability;
      Previous = new AnalogInput(baseInstance+2, hidden);
      Minimum = new AnalogInput(baseInstance+4, hidden);
      Maximum = new AnalogInput(baseInstance+6, hidden);
    }
  }
  
  ///////////////////////////////////////////////////////////////////////
  // AnalogInputs.NormalGroup
  ///////////////////////////////////////////////////////////////////////
  public class NormalGroup
  {
    public readonly BACnetProperty Reliability;
    public readonly AnalogInput Continuous;
    public readonly AnalogInput Smoothed;
    public readonly AnalogInput Minimum;
    public readonly AnalogInput Maximum;
    public readonly AnalogInput Average;

    /// <summary>
    /// Five members at even offsets 0 to 8 from the base. Base 310 yields Continuous 310, Smoothed
    /// 312, Minimum 314, Maximum 316 and Average 318. Inside AnalogInputs, an unqualified
    /// NormalGroup resolves to this nested class, not to Accumulators.NormalGroup.
    /// </summary>
    public NormalGroup(UInt32 baseInstance, bool hidden = false)
    {
      Continuous = new AnalogInput(baseInstance, hidden);
      Reliability = Continuous.Reliability;
      Smoothed = new AnalogInput(baseInstance+2, hidden);
      Minimum = new AnalogInput(baseInstance+4, hidden);
      Maximum = new AnalogInput(baseInstance+6, hidden);
      Average = new AnalogInput(baseInstance+8, hidden);
    }
  }
  
  ///////////////////////////////////////////////////////////////////////
  // AnalogInputs.EnergyGroup
  ///////////////////////////////////////////////////////////////////////
  public class EnergyGroup
  {
    public readonly BACnetProperty Reliability;
    public readonly AnalogInput Accumulator;
    public readonly AnalogInput Import;
    public readonly AnalogInput Export;
    
    /// <summary>
    /// Three members at base, base+2 and base+4, for example 740, 742 and 744. EnergyGroup2 repeats
    /// this layout and adds Net at base+6.
    /// </summary>
    public EnergyGroup(UInt32 baseInstance, bool hidden = false)
    {
      Accumulator = new AnalogInput(baseInstance, hidden);
      Reliability = Accumulator.Reliability;
      Import = new AnalogInput(baseInstance+2, hidden);
      Export = new AnalogInput(baseInstance+4, hidden);
    }
  }
  
  ///////////////////////////////////////////////////////////////////////
  // AnalogInputs.EnergyGroup2
  ///////////////////////////////////////////////////////////////////////
  public class EnergyGroup2
  {
    public readonly BACnetProperty Reliability;
    public readonly AnalogInput Accumulator;
    public readonly AnalogInput Import;
    public readonly AnalogInput Export;
    public readonly AnalogInput Net;
    
    /// <summary>
    /// Differs from EnergyGroup only by Net at base+6, so base 700 covers 700 to 706 and the next
    /// block must start above 706.
    /// </summary>
    public EnergyGroup2(UInt32 baseInstance, bool hidden = false)
    {
      Accumulator = new AnalogInput(baseInstance, hidden);
      Reliability = Accumulator.Reliability;
      Import = new AnalogInput(baseInstance+2, hidden);
      Export = new AnalogInput(baseInstance+4, hidden);
      Net = new AnalogInput(baseInstance+6, hidden);
    }
  }
  
  ///////////////////////////////////////////////////////////////////////
  // AnalogInputs.PowerGroup
  ///////////////////////////////////////////////////////////////////////
  public class PowerGroup
  {
    public readonly BACnetProperty Reliability;
    public readonly AnalogInput Continuous;
    public readonly AnalogInput Smoothed;
    public readonly AnalogInput Minimum;
    public readonly AnalogInput Maximum;
    public readonly AnalogInput OverallAverage;
    public readonly AnalogInput ImportAverage;
    public readonly AnalogInput ExportAverage;

    /// <summary>
    /// Seven members at even offsets 0 to 12, the widest group block in this file. Base 620 gives
    /// 620 through 632. Within a phase, RealPower at base+600 ends at base+612, below ReactivePower
    /// at base+640.
    /// </summary>
    public PowerGroup(UInt32 baseInstance, bool hidden = false)
    {
      Continuous = new AnalogInput(baseInstance, hidden);
      Reliability = Continuous.Reliability;
      Smoothed = new AnalogInput(baseInstance+2, hidden);
      Minimum = new AnalogInput(baseInstance+4, hidden);
      Maximum = new AnalogInput(baseInstance+6, hidden);
      OverallAverage = new AnalogInput(baseInstance+8, hidden);
      ImportAverage = new AnalogInput(baseInstance+10, hidden);
      ExportAverage = new AnalogInput(baseInstance+12, hidden);
    }
  }
  
  ///////////////////////////////////////////////////////////////////////
  // AnalogInputs.PhaseGroup
  ///////////////////////////////////////////////////////////////////////
  public class PhaseGroup
  {
    public readonly AnalogInput InstantaneousVoltage;
    public readonly AnalogInput InstantaneousCurrent;
    
    public readonly NormalGroup RmsVoltage;
    public readonly NormalGroup PhaseToPhaseVoltageAngle;
    public readonly NormalGroup PhaseToPhaseRmsVoltage;
    public readonly NormalGroup RmsCurrent;
    public readonly NormalGroup CurrentAngle;
    public readonly NormalGroup PowerFactor;

    public readonly PowerGroup RealPower;
    public readonly PowerGroup ReactivePower;
    public readonly PowerGroup ApparentPower;
    public readonly EnergyGroup2 TotalRealEnergy;
    public readonly EnergyGroup TotalReactiveEnergy;
    public readonly EnergyGroup TotalApparentEnergy;

    public readonly DemandGroup DemandRealPower;
    public readonly DemandGroup DemandReactivePower;
    public readonly DemandGroup DemandApparentPower;
    
    /// <summary>
    /// Many offsets equal top-level bases. For example, base 2000 puts RmsVoltage at 2420, which is
    /// the top-level PhaseAverageRmsVoltage base of 420 plus 2000. Only the two instantaneous
    /// inputs pass true directly; every group here uses the default flag. With base 1000,
    /// InstantaneousVoltage lands at 1230, RmsCurrent at 1520 to 1528 and DemandApparentPower at
    /// 1860 to 1866.
    /// </summary>
    public PhaseGroup(UInt32 baseInstance)
    {
      InstantaneousVoltage = new AnalogInput(baseInstance+230, true);
      InstantaneousCurrent = new AnalogInput(baseInstance+330, true);
      RmsVoltage = new NormalGroup(baseInstance+420);
      PhaseToPhaseVoltageAngle = new NormalGroup(baseInstance+440);
      PhaseToPhaseRmsVoltage = new NormalGroup(baseInstance+450);
      RmsCurrent = new NormalGroup(baseInstance+520);
      CurrentAngle = new NormalGroup(baseInstance+540);
      PowerFactor = new NormalGroup(baseInstance+550);
      
      RealPower = new PowerGroup(baseInstance+600);
      ReactivePower = new PowerGroup(baseInstance+640);
      ApparentPower = new PowerGroup(baseInstance+660);
      TotalRealEnergy = new EnergyGroup2(baseInstance+700);
      TotalReactiveEnergy = new EnergyGroup(baseInstance+740);
      TotalApparentEnergy = new EnergyGroup(baseInstance+760);

      DemandRealPower = new DemandGroup(baseInstance+800);
      DemandReactivePower = new DemandGroup(baseInstance+840);
      DemandApparentPower = new DemandGroup(baseInstance+860);
    }
  }
}

	///////////////////////////////////////////////////////////////////////
	// AnalogValues
	///////////////////////////////////////////////////////////////////////
public class AnalogValues
{
  public readonly AnalogValue ConfigurationVersion;
  public readonly AnalogValue ConfigurationWriteCount;
  public readonly AnalogValue ResetCount;
  public readonly AnalogValue UpTime;
  public readonly AnalogValue TotalUpTime;
  public readonly AnalogValue CpuUsage;
  public readonly AnalogValue MinimumFreeStack;
  public readonly AnalogValue MaximumRs485Time;
  public readonly AnalogValue MacAddress;
  public readonly AnalogValue Rs485BaudRate;
  public readonly AnalogValue TemperatureCalibrationOffset;
  public readonly AnalogValue AdcCalibrationFactor;
  public readonly AnalogValue SmoothedTemperatureResponseTime;
  public readonly AnalogValue SmoothedFrequencyResponseTime;
  public readonly AnalogValue SmoothedVoltageResponseTime;
  public readonly AnalogValue SmoothedCurrentResponseTime;
  public readonly AnalogValue MinimumAutoGainCoolDownTime;
  public readonly AnalogValue SensorAdcResetTime;
  public readonly AnalogValue SmoothedPowerResponseTime;
  public readonly AnalogValue EnergyTimestamp;
  public readonly AnalogValue EnergyTimestamp2;
  public readonly AnalogValue InstantaneousTimestamp;
  public readonly AnalogValue DemandSynchronizationHour;
  public readonly AnalogValue DemandWindow;
  public readonly AnalogValue ElapsedDemandWindow;
  public readonly AnalogValue DemandWindowCount;
  public readonly AnalogValue ConfigurationReset;
  public readonly AnalogValue StatisticsReset;
  public readonly AnalogValue EnergyResetCount;
  public readonly AnalogValue ConfigurationMode;
  public readonly AnalogValue SetupButtonCount;
  public readonly AnalogValue PulseInputDebounceTime;
  public readonly AnalogValue LedTestOverride;
  public readonly AnalogValue PowerPrintFrequency;
  public readonly AnalogValue PowerPrintFrequencyTolerance;
  public readonly AnalogValue PowerPrintVoltageTolerance;
  public readonly AnalogValue PowerPrintVoltageAngleTolerance;
  public readonly AnalogValue EventCount;
  public readonly AnalogValue ActiveConditions;
  public readonly AnalogValue AssertCount;
  public readonly AnalogValue AssertLog;
  
  public readonly PhaseGroup[] Phase;
  /// <summary>
  /// Static, so it is shared by all instances and can be read as AnalogValues.ConfigurationModeKey
  /// without building the object tree.
  /// </summary>
  public static readonly UInt32 ConfigurationModeKey = 1639228967;
  
  // AnalogValue descriptions
  public AnalogValues()
  {
    // Each analog value here gets a single instance number rather than a group block. Some pass
    // true as a second argument; the rest use the one-argument constructor. Keep these numbers
    // distinct from one another and from the phase numbers, which run from 1102 to 3430.
    ConfigurationVersion = new AnalogValue(100, true);
    ConfigurationWriteCount = new AnalogValue(101, true);
    ResetCount = new AnalogValue(103);
    UpTime = new AnalogValue(104);
    TotalUpTime = new AnalogValue(106, true);
    CpuUsage = new AnalogValue(108, true);
    MinimumFreeStack = new AnalogValue(109, true);
    MaximumRs485Time = new AnalogValue(120, true);
    MacAddress = new AnalogValue(123);
    Rs485BaudRate = new AnalogValue(124);
    TemperatureCalibrationOffset = new AnalogValue(130, true);
    AdcCalibrationFactor = new AnalogValue(132, true);
    SmoothedTemperatureResponseTime = new AnalogValue(134);
    SmoothedFrequencyResponseTime = new AnalogValue(142);
    SmoothedVoltageResponseTime = new AnalogValue(144);
    SmoothedCurrentResponseTime = new AnalogValue(154);
    MinimumAutoGainCoolDownTime = new AnalogValue(158, true);
    SensorAdcResetTime = new AnalogValue(159, true);
    SmoothedPowerResponseTime = new AnalogValue(164);
    EnergyTimestamp = new AnalogValue(174);
    EnergyTimestamp2 = new AnalogValue(176, true);
    InstantaneousTimestamp = new AnalogValue(178, true);
    DemandSynchronizationHour = new AnalogValue(182);
    DemandWindow = new AnalogValue(183);
    ElapsedDemandWindow = new AnalogValue(184);
    DemandWindowCount = new AnalogValue(186);
    ConfigurationReset = new AnalogValue(190);
    StatisticsReset = new AnalogValue(192);
    EnergyResetCount = new AnalogValue(194);
    ConfigurationMode = new AnalogValue(198, true);
    SetupButtonCount = new AnalogValue(204, true);
    PulseInputDebounceTime = new AnalogValue(208);
    LedTestOverride = new AnalogValue(230, true);
    PowerPrintFrequency = new AnalogValue(242);
    PowerPrintFrequencyTolerance = new AnalogValue(244);
    PowerPrintVoltageTolerance = new AnalogValue(246);
    PowerPrintVoltageAngleTolerance = new AnalogValue(248);
    ActiveConditions = new AnalogValue(400);
    EventCount = new AnalogValue(900, true);
    AssertCount = new AnalogValue(980, true);
    AssertLog = new AnalogValue(981, true);
    
    // The phase blocks at 1000, 2000 and 3000 use offsets 102 to 430, so Phase[2] spans 3102 to
    // 3430. All of them stay clear of the top-level values, which end at 981.
    Phase = new PhaseGroup[3] { new PhaseGroup(1000), new PhaseGroup(2000), new PhaseGroup(3000) };
  }

  ///////////////////////////////////////////////////////////////////////
  // AnalogValues.PhaseGroup
  ///////////////////////////////////////////////////////////////////////
  public class PhaseGroup
  {
    public readonly AnalogValue ConfigurationVersion;
    public readonly AnalogValue SensorIdentity;
    public readonly AnalogValue PowerPrintIdentity;
    public readonly AnalogValue CommandResult;
    public readonly AnalogValue AdcCoolDownTime;
    public readonly AnalogValue ClockOffset;
    public readonly AnalogValue VoltageRating;
    public readonly AnalogValue VoltageMultiplier;
    public readonly AnalogValue PowerPrintVoltage;
    public readonly AnalogValue PowerPrintVoltageAngle;
    public readonly AnalogValue VoltageRatio;
    public readonly AnalogValue CurrentRating;
    public readonly AnalogValue CurrentMultiplier;
    public readonly AnalogValue CurrentGain;
    public readonly AnalogValue CurrentGainCoolDownTime;
    public readonly AnalogValue CurrentRatio;
    public readonly AnalogValue PowerMultiplier;
    public readonly AnalogValue CurrentDerivativeCnt;
    public readonly AnalogValue MaximumCurrentDerivative;
    public readonly AnalogValue EnergyRatio;
    public readonly AnalogValue StatisticsReset;
    public readonly AnalogValue VoltageCalibration;
    public readonly AnalogValue VoltageTemperatureFactor;
    public readonly AnalogValue CurrentCalibration;
    public readonly AnalogValue CurrentTemperatureFactor;
    public readonly AnalogValue AngleCalibration;
    public readonly AnalogValue CurrentGainCalibration;
    public readonly AnalogValue ActiveConditions;
    public readonly AnalogValue VoltageCrossingTimestamp;
    
    /// <summary>
    /// Each member is one object at base plus a fixed offset. For base 1000, ConfigurationVersion
    /// is 1102 and VoltageCrossingTimestamp is 1430. StatisticsReset (+192) and ActiveConditions
    /// (+400) repeat, once per phase, the top-level objects at 192 and 400.
    /// </summary>
    public PhaseGroup(UInt32 baseInstance)
    {
      ConfigurationVersion = new AnalogValue(baseInstance+102, true);
      SensorIdentity = new AnalogValue(baseInstance+107, true);
      PowerPrintIdentity = new AnalogValue(baseInstance+108, true);
      CommandResult = new AnalogValue(baseInstance+110, true);
      AdcCoolDownTime = new AnalogValue(baseInstance+118, true);
      ClockOffset = new AnalogValue(baseInstance+119, true);
      VoltageRating = new AnalogValue(baseInstance+140);
      VoltageMultiplier = new AnalogValue(baseInstance+142);
      PowerPrintVoltage = new AnalogValue(baseInstance+144);
      PowerPrintVoltageAngle = new AnalogValue(baseInstance+146);
      VoltageRatio = new AnalogValue(baseInstance+148, true);
      CurrentRating = new AnalogValue(baseInstance+150);
      CurrentMultiplier = new AnalogValue(baseInstance+152);
      CurrentGain = new AnalogValue(baseInstance+156, true);
      CurrentGainCoolDownTime = new AnalogValue(baseInstance+157, true);
      CurrentRatio = new AnalogValue(baseInstance+158, true);
      PowerMultiplier = new AnalogValue(baseInstance+162);
      CurrentDerivativeCnt = new AnalogValue(baseInstance+166, true);
      MaximumCurrentDerivative = new AnalogValue(baseInstance+167, true);
      EnergyRatio = new AnalogValue(baseInstance+168, true);
      StatisticsReset = new AnalogValue(baseInstance+192);
      VoltageCalibration = new AnalogValue(baseInstance+200, true);
      VoltageTemperatureFactor = new AnalogValue(baseInstance+208, true);
      CurrentCalibration = new AnalogValue(baseInstance+300, true);
      CurrentTemperatureFactor = new AnalogValue(baseInstance+308, true);
      AngleCalibration = new AnalogValue(baseInstance+309, true);
      CurrentGainCalibration = new AnalogValue(baseInstance+310, true);
      ActiveConditions = new AnalogValue(baseInstance+400);
      VoltageCrossingTimestamp = new AnalogValue(baseInstance+430, true);
    }
  }
  
  /// <summary>
  /// Each member is a distinct single bit, so several can be combined in one integer with | and
  /// tested with &amp;. For example, MismatchedVoltage | Not3Phase is 32 + 128 = 160. The bits 32,
  /// 64 and 128 are reused under different names in ActiveConditionPhaseValues, so a bit pattern
  /// must be read with the enum that matches where it came from.
  /// </summary>
  public enum ActiveConditionValues
  {
    MismatchedVoltage = 32,
    ReverseRSTOrder = 64,
    Not3Phase = 128,
    FrequencyDrift = 4096,
    PhaseDrift = 32768,
  }
  
  /// <summary>
  /// These are also single-bit values, from 4 up to 8192 with 4096 skipped; PhaseLoss | OverCurrent
  /// gives 8 + 64 = 72. The enum has no Flags attribute, so ToString on a combined value prints the
  /// number, not the member names.
  /// </summary>
  public enum ActiveConditionPhaseValues
  {
    NegativePower = 4,
    PhaseLoss = 8,
    BadFrequency = 16,
    LowPowerFactor = 32,
    OverCurrent = 64,
    OverVoltage = 128,
    HighHarmonics = 256,
    UnexpectedSensor = 512,
    MissingSensor = 1024,
    SurgeVoltage = 2048,
    BrownOutVoltage = 8192,
  }
  
  /// <summary>
  /// These keys are float fields set from integer literals through C#'s implicit int-to-float
  /// conversion. Every literal here is below 2^24, so each value is held exactly. A literal above
  /// 2^24 could be rounded and then compare unequal to the intended integer. Being static readonly,
  /// the keys are shared by all instances and cannot be reassigned after type initialization.
  /// </summary>
  public readonly static float ResetSystemAnalogKey = 0x48b5a1;
	public readonly static float ResetSystemDemandKey = 0x517461;
	public readonly static float ResetSystemAccumulatorsKey = 0x656da1;
	public readonly static float ResetSystemAllKey = 0x58ac61;
	public readonly static float ResetAllAnalogKey = 0x74b5bd;
	public readonly static float ResetAllDemandKey = 0x73747d;
	public readonly static float ResetAllAccumulatorsKey = 0x696dbd;
	public readonly static float ResetAllStatisticsKey = 0x48ac7d;
	public readonly static float SetFactoryDefaultKey = 0x94016a;
	public readonly static float Reset_R_AnalogKey = 0x76b5a5;
	public readonly static float Reset_R_DemandKey = 0x4f7465;
	public readonly static float Reset_R_AccumulatorsKey = 0x736da5;
	public readonly static float Reset_R_AllKey = 0x5eac65;
	public readonly static float Reset_S_AnalogKey = 0x64b5a9;
	public readonly static float Reset_S_DemandKey = 0x6d7469;
	public readonly static float Reset_S_AccumulatorsKey = 0x416da9;
	public readonly static float Reset_S_AllKey = 0x5cac69;
	public readonly static float Reset_T_AnalogKey = 0x40b5b1;
	public readonly static float Reset_T_DemandKey = 0x497471;
	public readonly static float Reset_T_AccumulatorsKey = 0x636db1;
	public readonly static float Reset_T_AllKey = 0x42ac71;
}

	///////////////////////////////////////////////////////////////////////
	// BinaryInputs
	///////////////////////////////////////////////////////////////////////
public class BinaryInputs
{
  public readonly BinaryInput SetupButton;
  public readonly BinaryInput BinaryInput1;
  public readonly BinaryInput BinaryInput2;
  
  /// <summary>
  /// Three binary inputs at consecutive instances 200, 201 and 202, each built with false as the
  /// second argument. These numbers overlap the AnalogValues range, but those objects are built as
  /// a different type.
  /// </summary>
  public BinaryInputs()
  {
    SetupButton = new BinaryInput(200, false);
    BinaryInput1 = new BinaryInput(201, false);
    BinaryInput2 = new BinaryInput(202, false);
  }
}
}
