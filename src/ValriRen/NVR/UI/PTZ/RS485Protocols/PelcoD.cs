/*
 * Each public method picks the command and data bytes for one camera action and hands them to
 * Message, which adds the sync byte and checksum. The methods only return the 7-byte frame, and
 * the caller sends it.
 */
namespace ValriRen.NVR.UI.PTZ.RS485Protocols
{
    /// <summary>
    /// Builds Pelco-D frames: 0xFF, address, command 1, command 2, data 1, data 2, checksum
    /// (sum of bytes 2 to 6 modulo 256). Data 1 carries the pan speed, data 2 the tilt speed
    /// or the preset number.
    /// </summary>
    public class PelcoD
    {
        private const byte STX = 0xFF;

        // Command 2 bits
        private const byte PAN_RIGHT = 0x02;
        /// <summary>
        /// The pan, tilt, zoom and far-focus values are single bits of command 2, so pan and tilt
        /// can be ORed together.
        /// </summary>
        private const byte PAN_LEFT = 0x04;
        private const byte TILT_UP = 0x08;
        private const byte TILT_DOWN = 0x10;
        private const byte ZOOM_TELE = 0x20;
        private const byte ZOOM_WIDE = 0x40;
        private const byte FOCUS_FAR = 0x80;
        // Command 1 bit
        private const byte FOCUS_NEAR = 0x01;

        // Extended commands (command 2)
        private const byte PRESET_SET = 0x03;
        private const byte PRESET_GOTO = 0x07;

        public enum Tilt { Up, Down }
        public enum Pan { Left, Right }
        public enum Zoom { Tele, Wide }
        public enum Focus { Near, Far }
        public enum PresetAction { Set, Goto }

        public byte[] CameraTilt(uint deviceAddress, Tilt action, uint speed)
        {
            // Only the low 8 bits of speed are kept, so 300 becomes 44.
            return Message(deviceAddress, 0x00, action == Tilt.Up ? TILT_UP : TILT_DOWN, 0x00, (byte)speed);
        }

        public byte[] CameraPan(uint deviceAddress, Pan action, uint speed)
        {
            return Message(deviceAddress, 0x00, action == Pan.Right ? PAN_RIGHT : PAN_LEFT, (byte)speed, 0x00);
        }

        public byte[] CameraPanTilt(uint deviceAddress, Pan panAction, uint panSpeed, Tilt tiltAction, uint tiltSpeed)
        {
            // Pan.Right with Tilt.Up gives 0x02 | 0x08 = 0x0A.
            byte command2 = (byte)((panAction == Pan.Right ? PAN_RIGHT : PAN_LEFT) | (tiltAction == Tilt.Up ? TILT_UP : TILT_DOWN));
            return Message(deviceAddress, 0x00, command2, (byte)panSpeed, (byte)tiltSpeed);
        }

        public byte[] CameraZoom(uint deviceAddress, Zoom action)
        {
            return Message(deviceAddress, 0x00, action == Zoom.Tele ? ZOOM_TELE : ZOOM_WIDE, 0x00, 0x00);
        }

        public byte[] CameraFocus(uint deviceAddress, Focus action)
        {
            if (action == Focus.Near)
            {
                // Near focus is the one action carried in command 1.
                return Message(deviceAddress, FOCUS_NEAR, 0x00, 0x00, 0x00);
            }
            return Message(deviceAddress, 0x00, FOCUS_FAR, 0x00, 0x00);
        }

        public byte[] Preset(uint deviceAddress, byte preset, PresetAction action)
        {
            // The preset number goes in data 2, and Set and Goto differ only in command 2.
            return Message(deviceAddress, 0x00, action == PresetAction.Set ? PRESET_SET : PRESET_GOTO, 0x00, preset);
        }

        public byte[] CameraStop(uint deviceAddress)
        {
            // A frame with no command bits set is the stop command.
            return Message(deviceAddress, 0x00, 0x00, 0x00, 0x00);
        }

        private byte[] Message(uint address, byte command1, byte command2, byte data1, byte data2)
        {
            // Addresses above 255 wrap, so 257 becomes 1.
            byte addr = (byte)address;
            // Address 1, pan right at speed 32: 1+0+2+32+0 = 35, giving FF 01 00 02 20 00 23.
            byte checksum = (byte)((addr + command1 + command2 + data1 + data2) % 256);
            return new byte[] { STX, addr, command1, command2, data1, data2, checksum };
        }
    }
}
