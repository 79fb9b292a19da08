// ContentBuilder stands in for the XNA 3.1 content pipeline that used to build the game's Content folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentBuilder
{
    /// <summary>
    /// Usage: ContentBuilder &lt;sourceDir&gt; &lt;outDir&gt;. Writes levels, big files, placeholder
    /// textures, sprite fonts and XACT audio placeholders into outDir.
    /// </summary>
    public static class Program
    {
        const string LevelReader = "TaltaNex.LevelDataTypeReader, ClockClasses";
        const string BigFileReader = "TaltaNex.BigFileTypeReader, ClockClasses";
        const string TextureReader = "Microsoft.Xna.Framework.Content.Texture2DReader";
        const int TextureSize = 64;

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ContentBuilder <sourceDir> <outDir>");
                return 1;
            }
            string sourceDir = Path.GetFullPath(args[0]).TrimEnd(Path.DirectorySeparatorChar);
            string outDir = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(outDir);

            BuildLevels(sourceDir, outDir);
            BuildBigFile(sourceDir, outDir, "drawNodes", "art", "DrawNodeBigFile");
            BuildBigFile(sourceDir, outDir, "anims", "anm", "AnimBigFile");
            BuildBigFile(sourceDir, outDir, "gameplayData", "gpl", "GameplayBigFile");
            BuildTextures(sourceDir, outDir);
            FontBuilder.BuildAll(Path.Combine(outDir, "fonts"));
            XactBuilder.BuildAll(Path.Combine(outDir, "audio"));
            Console.WriteLine("ContentBuilder: wrote content from " + sourceDir + " to " + outDir);
            return 0;
        }

        /// <summary>
        /// Writes an uncompressed XNB: header, type readers (version 0), no shared resources, the
        /// primary object as reader #1, then whatever body writes. The size field is patched last.
        /// </summary>
        public static void WriteXnb(string path, string[] readers, Action<BinaryWriter> body)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter w = new BinaryWriter(ms);
                w.Write(new byte[] { (byte)'X', (byte)'N', (byte)'B', (byte)'w', 5, 0 });
                w.Write(0);
                w.Write7BitEncodedInt(readers.Length);
                foreach (string reader in readers)
                {
                    w.Write(reader);
                    w.Write(0);
                }
                w.Write7BitEncodedInt(0);
                w.Write7BitEncodedInt(1);
                body(w);
                w.Flush();
                ms.Position = 6;
                w.Write((int)ms.Length);
                w.Flush();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, ms.ToArray());
            }
        }

        /// <summary>
        /// Each levels/*.lev becomes levels/&lt;name&gt;.xnb holding the file bytes verbatim.
        /// </summary>
        static void BuildLevels(string sourceDir, string outDir)
        {
            string levelDir = Path.Combine(sourceDir, "levels");
            if (!Directory.Exists(levelDir))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(levelDir, "*.lev"))
            {
                byte[] bytes = File.ReadAllBytes(file);
                string target = Path.Combine(outDir, "levels", Path.GetFileNameWithoutExtension(file) + ".xnb");
                WriteXnb(target, new[] { LevelReader }, w => w.Write(bytes));
            }
        }

        /// <summary>
        /// Packs one folder with the game's own BigFile.RecordAllFiles. A missing folder is packed
        /// from an empty temporary folder of the same name, giving an index with no files.
        /// </summary>
        static void BuildBigFile(string sourceDir, string outDir, string folder, string ext, string outName)
        {
            string root = sourceDir;
            string tempRoot = null;
            if (!Directory.Exists(Path.Combine(sourceDir, folder)))
            {
                tempRoot = Path.Combine(Path.GetTempPath(), "ContentBuilder-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Path.Combine(tempRoot, folder));
                root = tempRoot;
            }
            try
            {
                FileMan.pathSepStr = Path.DirectorySeparatorChar.ToString();
                FileMan.folderNameStatic = folder;
                FileMan.extStatic = ext;
                FileMan.filePathStartStatic = root;
                WriteXnb(Path.Combine(outDir, outName + ".xnb"), new[] { BigFileReader },
                    w => BigFile.RecordAllFiles(w, root, true));
            }
            finally
            {
                if (tempRoot != null)
                {
                    Directory.Delete(tempRoot, true);
                }
            }
        }

        /// <summary>
        /// Writes one white 64x64 texture for the fixed names and for every skin listed by a draw
        /// node (.art: version, iteration, camX, camY, zoom, skinCount, then one skin per line).
        /// </summary>
        static void BuildTextures(string sourceDir, string outDir)
        {
            HashSet<string> names = new HashSet<string>(StringComparer.Ordinal) { @"effects\basic\colorSquare", @"menus\clock_loading" };
            string nodeDir = Path.Combine(sourceDir, "drawNodes");
            if (Directory.Exists(nodeDir))
            {
                foreach (string file in Directory.GetFiles(nodeDir, "*.art", SearchOption.AllDirectories))
                {
                    string[] lines = File.ReadAllText(file).Split('\n');
                    int skinCount = lines.Length > 5 ? int.Parse(lines[5].Trim()) : 0;
                    for (int i = 0; i < skinCount && 6 + i < lines.Length; i++)
                    {
                        string skin = lines[6 + i].Trim();
                        if (skin.Length > 0)
                        {
                            names.Add(skin);
                        }
                    }
                }
            }

            byte[] pixels = new byte[TextureSize * TextureSize * 4];
            Array.Fill(pixels, (byte)255);
            foreach (string name in names)
            {
                string relative = name.Replace('\\', Path.DirectorySeparatorChar) + ".xnb";
                WriteXnb(Path.Combine(outDir, "textures", relative), new[] { TextureReader },
                    w => WriteTextureBody(w, TextureSize, TextureSize, pixels));
            }
        }

        /// <summary>
        /// Texture2D body: SurfaceFormat.Color (0), width, height, one mip level of RGBA bytes.
        /// </summary>
        public static void WriteTextureBody(BinaryWriter w, int width, int height, byte[] rgba)
        {
            w.Write(0);
            w.Write(width);
            w.Write(height);
            w.Write(1);
            w.Write(rgba.Length);
            w.Write(rgba);
        }
    }
}
