// Stand-in for the vendor CIU driver library: its enumerations, with the members the wrapper uses.
namespace Keysight.UXM.Platform.CIU
{
    /// <summary>
    /// RF ports of a DUT IF channel; the other names are the same four ports.
    /// </summary>
    public enum Connector
    {
        RfIn,
        RfOut,
        DUTIF_1,
        DUTIF_2,
        Generator = RfIn,
        VNA_PORT3 = RfIn,
        VNA_PORT4 = RfOut,
        DUT_PORT_1 = DUTIF_1,
        INA_IN_3_RF_IF1 = DUTIF_1,
        DUT_PORT_2 = DUTIF_2,
        DUTOUTRear = DUTIF_2
    }

    /// <summary>
    /// Switch elements of an RF path.
    /// </summary>
    public enum ConnectionOption
    {
        CouplerEnabled,
        NoChange,
        FrontPanel,
        DUTIFRearAmpPath,
        DUTIFRearAttPath,
        UpConvertTdd,
        UpConvertDirect,
        BypassedPath,
        Preselector1_8GHzlD,
        Preselector1_8GHzlE,
        Lowpass26_5GHz,
        Bypass26_5GHz,
        Lowpass2_8GHz,
        Bypass2_8GHz,
        CIUBypass = UpConvertDirect,
        CIULoopback = BypassedPath
    }

    public enum BncTrigger
    {
        BNC1
    }

    public enum TriggerDirection
    {
        Out
    }

    public enum ChannelCardADC
    {
        LoDetector
    }

    public enum LoOscillator
    {
        DDS,
        OP1,
        OP2
    }

    public enum ChannelCardTrigger
    {
        TriggerSel0,
        Wideband1,
        Wideband2
    }

    public enum DDSCalibrationStatus
    {
        DDSCalibrationValid,
        DDSCalibrationInvalidFactoryCalRequired
    }

    public enum ChannelInterfaceType
    {
        RfPathIF,
        RemoteRadio
    }

    public enum AttenuationQuantity
    {
        dB,
        Raw,
        DAC,
        Internal,
        External,
        Detected
    }

    public enum UpDownPowerGainControl
    {
        UpConverterAtt,
        UpConverterAmp,
        UpConverterOutput,
        UpConverterPostAtten,
        UpConverterAtten1,
        UpConverterAtten2,
        DownConverterInput,
        DownConverterInputAmp,
        DownConverterLoopback,
        DownConverterLOFreq,
        DownConverterAtten0,
        DownConverterAtten1,
        DownConverterAtten2,
        DownConverterPostAtten
    }

    public enum ABUSMeasurements
    {
        LO_UP_DET1,
        LO_UP_DET2,
        LO_DN_DET1,
        LO_DN_DET2,
        NormalizedSignalPower,
        PhaseNoiseIfLow,
        IfDetectorLow,
        LoopbackPowerAdc
    }

    public enum LoggingOptions
    {
        Default
    }
}
