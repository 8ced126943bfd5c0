/*
 * Device command strings. A GetSet string is sent bare to query a value, and with a space and the
 * value appended to set it, as AbstractLaser does for pulse count, mode and frequency. The fields
 * are public and writable, so each instance can be changed.
 */
namespace FlareNX.Objects.Base.Laser
{
    public class FlareNXBaseCommandSet
    {
        public string GetFirmwareHead        = "HEAD:FIRM";
        public string GetFirmwareController  = "SYST:FIRM";
       
        public string GetSerialHead          = "HEAD:SER";
        public string GetSerialController    = "SYST:SER";
        
        public string SwitchLightOn  = "LD:SET:ENA ON";
        public string SwitchLightOff = "LD:SET:ENA OFF";
        /// <summary>
        /// Bare form queries the light state; the ON and OFF forms above set it.
        /// </summary>
        public string GetLightState  = "LD:SET:ENA";

        public string GetSetPulseMode      = "LD:PULS:MOD";
        public string GetSetPulseCounter   = "HEAD:PULS:COUNT";
        public string GetSetPulseFrequency = "LD:PULS:FRE";

        /// <summary>
        /// SetHandshakeOn sends the serial form first and the USB form only if that fails.
        /// </summary>
        public string SerialHandshakeOn = "SYST:COM:HAND:SERIAL ON";
        public string USBHandshakeOn    = "SYST:COM:HAND:USB ON";
        
        public string GetTYP            = "TYP";
        public string GetSetLMTemp      = "TEMP:LMT:SET";
        
        public string GetSetPulseCount  = "LD:PULS:NUMB";
        
        public string ResetController  = "*RST";
        public string ResetInterlock   = "SYST:INT RESET";
    }
}
