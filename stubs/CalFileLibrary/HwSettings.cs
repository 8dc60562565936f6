// Stand-in for the calibration-file library's interface types: the hardware settings a compensator computes.
namespace E7770CalFileLibrary.Interface
{
    using Iris.cal_lib.helper_functions;
    using Keysight.UXM.Platform.CIU;

    public class HwSettings
    {
        public UCHwSettings UcHwSettings;
        public DCHwSettings DcHwSettings;
        public HwValue<double> LOPower;
        public HwValue<double> LODetTarget;
    }

    public class UCHwSettings
    {
        public HwValue<ConnectionOption> UCPath;
        public HwValue<double> VATT1UC_dB;
        public HwValue<double> VATT2UC_DAC;
        public HwValue<double> VATT2UC_dB;
        public HwValue<double> VATT3UC_DAC;
        public HwValue<double> VATT3UC_dB;
        public HwValue<double> UCAttenPathResponse;
        public HwValue<double> UCAttenPathResponse_FrontPanel;
        public HwValue<double> UCAmpPathResponse;
        public HwValue<double> UCAmpPathResponse_FrontPanel;
    }

    public class DCHwSettings
    {
        public HwValue<double> DCAttenPathResponse;
        public HwValue<double> DCAttenPathResponse_FrontPanel;
        public HwValue<double> VATT1DC_DAC;
        public HwValue<double> VATT1DC_dB;
        public HwValue<double> VATT2DC_DAC;
        public HwValue<double> VATT2DC_dB;
        public HwValue<double> VATT3DC_DAC;
        public HwValue<double> VATT3DC_dB;
        public HwValue<double> VATT4DC_dB;
    }
}
