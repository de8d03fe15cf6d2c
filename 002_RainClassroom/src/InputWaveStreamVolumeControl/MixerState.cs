using System;
using NAudio.Mixer;

namespace InputWaveStreamVolumeControl
{
    /// <summary>
    /// Recording volume of the first wave-in device through the Windows mixer (used on XP),
    /// 0..65535.
    /// </summary>
    public static class MixerState
    {
        private static UnsignedMixerControl VolumeControl()
        {
            var line = new MixerLine(IntPtr.Zero, 0, MixerFlags.WaveIn);
            foreach (var control in line.Controls)
            {
                if (control.ControlType == MixerControlType.Volume) return (UnsignedMixerControl)control;
            }
            foreach (var source in line.Sources)
            {
                foreach (var control in source.Controls)
                {
                    if (control.ControlType == MixerControlType.Volume) return (UnsignedMixerControl)control;
                }
            }
            throw new InvalidOperationException("No recording volume control");
        }

        public static int GetVolume()
        {
            return (int)VolumeControl().Value;
        }

        public static void SetVolume(int volume)
        {
            VolumeControl().Value = (uint)Math.Max(0, Math.Min(0xFFFF, volume));
        }
    }
}
