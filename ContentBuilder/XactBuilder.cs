// XactBuilder stands in for the XNA content pipeline's XACT project build (silent placeholder audio).
using System.IO;
using System.Text;

namespace ContentBuilder
{
    /// <summary>
    /// Writes a minimal XACT engine (.xgs), in-memory wave bank (.xwb) with one silent wave, and
    /// sound bank (.xsb) of simple cues. The loose-file mode reads the same three files, named with
    /// a "Win" prefix, from ClockApp/Content/audio, where they are kept as they were written here.
    /// </summary>
    public static class XactBuilder
    {
        static readonly string[] Categories = { "Global", "Default", "Music", "SoundEffects" };
        const ushort SoundEffectsCategory = 3;
        static readonly string[] Cues = { "clockticksingle", "menu_pick", "menu_updown", "menu_switch_clock", "alarm_beep" };
        const string WaveBankName = "Wave Bank";
        const string SoundBankName = "Sound Bank";
        const int SampleCount = 2205;

        public static void BuildAll(string audioDir)
        {
            Directory.CreateDirectory(audioDir);
            byte[] xgs = BuildEngine();
            byte[] xwb = BuildWaveBank();
            byte[] xsb = BuildSoundBank();
            File.WriteAllBytes(Path.Combine(audioDir, "clockAudio.xgs"), xgs);
            File.WriteAllBytes(Path.Combine(audioDir, "Wave Bank.xwb"), xwb);
            File.WriteAllBytes(Path.Combine(audioDir, "Sound Bank.xsb"), xsb);
        }

        // The header that the global settings and the sound bank share.
        static void WriteHeader(BinaryWriter w, string magic, ushort formatVersion)
        {
            w.Write(Encoding.ASCII.GetBytes(magic));
            w.Write((ushort)46);               // tool version
            w.Write(formatVersion);
            w.Write((ushort)0);                // crc
            w.Write(0); w.Write(0);            // last modified
            w.Write((byte)1);                  // platform
        }

        static byte[] BuildEngine()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            int catsOffset = 77;
            int catNamesOffset = catsOffset + Categories.Length * 10;
            WriteHeader(w, "XGSF", 42);
            w.Write((ushort)Categories.Length);
            w.Write((ushort)0);                // variables
            w.Write((ushort)0); w.Write((ushort)0);
            w.Write((ushort)0);                // rpc
            w.Write((ushort)0);                // dsp presets
            w.Write((ushort)0);                // dsp params
            w.Write(catsOffset);
            w.Write(0);                        // vars offset
            w.Write(0); w.Write(0); w.Write(0); w.Write(0);
            w.Write(catNamesOffset);
            w.Write(0); w.Write(0); w.Write(0); w.Write(0);
            for (int i = 0; i < Categories.Length; i++)
            {
                w.Write((byte)0xFF);           // max instances
                w.Write((ushort)0);            // fade in
                w.Write((ushort)0);            // fade out
                w.Write((byte)0);              // instance flags
                w.Write((ushort)(i == 0 ? 0xFFFF : 0));
                w.Write((byte)0xB4);           // 0 dB
                w.Write((byte)(Categories[i] == "Music" ? 3 : 2));
            }
            WriteNames(w, Categories);
            return ms.ToArray();
        }

        static byte[] BuildWaveBank()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            int dataLength = SampleCount * 2;
            w.Write(Encoding.ASCII.GetBytes("WBND"));
            w.Write(46);                       // content version
            w.Write(44);                       // header version
            w.Write(52); w.Write(96);          // bank data
            w.Write(148); w.Write(24);         // entry metadata
            w.Write(172); w.Write(0);          // seek tables
            w.Write(0); w.Write(0);            // entry names
            w.Write(172); w.Write(dataLength); // wave data
            w.Write(0);                        // flags: in-memory
            w.Write(1);                        // entry count
            WriteFixed(w, WaveBankName, 64);
            w.Write(24);                       // meta element size
            w.Write(64);                       // name element size
            w.Write(4);                        // alignment
            w.Write(0);                        // compact format
            w.Write(0L);                       // build time
            w.Write(SampleCount << 4);         // flags and duration
            w.Write(0x810AC444);               // PCM, mono, 22050 Hz, block align 2, 16-bit
            w.Write(0);                        // play offset
            w.Write(dataLength);
            w.Write(0); w.Write(0);            // loop
            w.Write(new byte[dataLength]);
            return ms.ToArray();
        }

        static byte[] BuildSoundBank()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            int nameTableLength = 0;
            foreach (string cue in Cues)
            {
                nameTableLength += cue.Length + 1;
            }
            int waveBankNamesOffset = 138;
            int simpleCuesOffset = waveBankNamesOffset + 64;
            int soundsOffset = simpleCuesOffset + Cues.Length * 5;
            int cueNamesOffset = soundsOffset + Cues.Length * 12;
            WriteHeader(w, "SDBK", 43);
            w.Write((ushort)Cues.Length);      // simple cues
            w.Write((ushort)0);                // complex cues
            w.Write((ushort)0);
            w.Write((ushort)Cues.Length);      // total cues
            w.Write((byte)1);                  // wave banks
            w.Write((ushort)Cues.Length);      // sounds
            w.Write((ushort)nameTableLength);
            w.Write((ushort)0);
            w.Write(simpleCuesOffset);
            w.Write(-1);                       // complex cues offset
            w.Write(cueNamesOffset);
            w.Write(0);
            w.Write(-1);                       // variation tables offset
            w.Write(0);
            w.Write(waveBankNamesOffset);
            w.Write(0); w.Write(0);            // cue name hash tables
            w.Write(soundsOffset);
            WriteFixed(w, SoundBankName, 64);
            WriteFixed(w, WaveBankName, 64);
            for (int i = 0; i < Cues.Length; i++)
            {
                w.Write((byte)0x04);
                w.Write(soundsOffset + i * 12);
            }
            for (int i = 0; i < Cues.Length; i++)
            {
                w.Write((byte)0);              // simple sound
                w.Write(SoundEffectsCategory);
                w.Write((byte)0xB4);           // volume 0 dB
                w.Write((short)0);             // pitch
                w.Write((byte)0);              // priority
                w.Write((ushort)12);           // entry length
                w.Write((ushort)0);            // wave index
                w.Write((byte)0);              // wave bank index
            }
            WriteNames(w, Cues);
            return ms.ToArray();
        }

        static void WriteNames(BinaryWriter w, string[] names)
        {
            foreach (string name in names)
            {
                w.Write(Encoding.ASCII.GetBytes(name));
                w.Write((byte)0);
            }
        }

        static void WriteFixed(BinaryWriter w, string text, int length)
        {
            byte[] bytes = new byte[length];
            Encoding.ASCII.GetBytes(text, 0, text.Length, bytes, 0);
            w.Write(bytes);
        }
    }
}
