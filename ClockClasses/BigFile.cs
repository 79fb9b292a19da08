/*
 * Packs every file with FileMan.extStatic under one folder tree into a single archive, and reads
 * it back so one file can be looked up by path. Building makes two depth-first walks in the same
 * order. RecursiveRecordFileInfo writes a table of directory names with each file's running byte
 * offset and size, and RecursiveRecordFileData then appends the raw bytes. The offsets only line
 * up because both walks list files and subdirectories the same way. Loading parses the table into
 * linked DirGroup and FileGroup lists and reads all the data into one ByteArray, and LoadWrap then
 * points that array at one file's slice.
 */
using Microsoft.Xna.Framework;
using System.IO;

public class BigFile
{
    /// <summary>
    /// Holds the whole data section after loading; LoadWrap moves the index and end inside it
    /// rather than copying a file out.
    /// </summary>
    public ByteArray byteArray;
    /// <summary>
    /// Head of a flat list of directories in depth-first order; nested directories are linked one
    /// after another, not as children.
    /// </summary>
    public DirGroup dirGroup;
    /// <summary>
    /// Path segment that LoadWrap strips up to, taken from the startName given to LoadBigFile.
    /// </summary>
    public string nodeStartName;

    /// <summary>
    /// One table entry: a name without extension, an offset from the start of the data section and
    /// a byte length, linked to the next file of the same directory.
    /// </summary>
    public class FileGroup
    {
        public string fileName;
        public FileGroup next;
        public int fileByteCount;
        public int fileByteStart;

        public FileGroup() { }
    }
    /// <summary>
    /// One directory's name, only its last path component, and the head of its file list.
    /// </summary>
    public class DirGroup
    {
        public string dirName;
        public FileGroup fileGroup;
        public DirGroup next;

        public DirGroup() { }
    }

    public static string drawNodeFileName = @"DrawNodeBigFile";
    public static string animFileName = @"AnimBigFile";
    public static string gameplayFileName = @"GameplayBigFile";
    public static string drawNodeExt = @"xxd";
    public static string animExt = @"xxa";
    public static string gameplayExt = @"xxg";
    public static string fileAutoGenStr = @"This file is a placeholder for the BigFile compilation and is auto-generated. Any changes here will be overwritten.";

    /// <summary>
    /// Marks the end of the table; the loader treats any other tag as the start of a directory
    /// record.
    /// </summary>
    public static string endOfTableString = @"EndOfTable";
    public static string recordFileName = @"\bigFileTemp.txt";
    /// <summary>
    /// Running offset for the next file's data. SaveFileInfo advances it, and RecordAllFiles resets
    /// it and then reads it as the total size.
    /// </summary>
    static int fileByteStart = 0;
    static int fileByteCount = 0;

    /// <summary>
    /// Replaces the file at the path with a new one that holds only the placeholder text line.
    /// </summary>
    public static void UpdateFile(string pathFileFull)
    {
        if (File.Exists(pathFileFull) == true)
        {
            File.Delete(pathFileFull);
        }
        Path.GetDirectoryName(pathFileFull);
        DirectoryInfo directoryInfo = new DirectoryInfo(pathFileFull);
        using (FileStream fs = File.Create(pathFileFull))
        {
            AnimNode.AddTextLine(fs, fileAutoGenStr);
            fs.Close();
        }
    }
    public static void UpdateFileDrawNode(string startPath)
    {
        // Joins startPath, the separator, the name, FileMan.dotStr and the extension; the two
        // methods below build their paths the same way.
        string drawFilePath = startPath + FileMan.pathSepStr + drawNodeFileName + FileMan.dotStr + drawNodeExt;
        UpdateFile(drawFilePath);
    }
    public static void UpdateFileAnim(string startPath)
    {
        string animFilePath = startPath + FileMan.pathSepStr + animFileName + FileMan.dotStr + animExt;
        UpdateFile(animFilePath);
    }
    public static void UpdateFileGameplay(string startPath)
    {
        string gameplayFilePath = startPath + FileMan.pathSepStr + gameplayFileName + FileMan.dotStr + gameplayExt;
        UpdateFile(gameplayFilePath);
    }

    public static string GetRecordName(string filePathStart)
    {
        // recordFileName already begins with a backslash, so no separator is added here.
        return (filePathStart + recordFileName);
    }
    /// <summary>
    /// Writes the index first, then the data. With files of 10 and 30 bytes, offsets are 0 and 10,
    /// and the size written is 40, the end of the last file.
    /// </summary>
    public static void RecordAllFiles(BinaryWriter bw, string filePathStart, bool calledFromCP)
    {
        // Both walks start at the FileMan.folderNameStatic folder under the given path, and the
        // data walk also uses that name to cut each file path down.
        filePathStart = filePathStart + FileMan.pathSepStr + FileMan.folderNameStatic;
        // Reset so a second build does not continue from the previous offsets.
        fileByteStart = 0;
        RecursiveRecordFileInfo(bw, filePathStart);
        AnimNode.AddTextLine(bw, endOfTableString);

        // The running offset has passed every file, so it is the total data size.
        int byteCount = fileByteStart;
        AnimNode.AddTextLine(bw, byteCount.ToString());

        // The data follows the size line directly, in the same order the table listed the files.
        RecursiveRecordFileData(bw, filePathStart, filePathStart, FileMan.folderNameStatic);
    }
    public static void RecordAllFiles(string filePathStart, bool calledFromCP)
    {
        // Deletes any earlier record file and writes a fresh one at the path GetRecordName gives.
        string newName = GetRecordName(filePathStart);
        if (File.Exists(newName) == true)
        {
            File.Delete(newName);
        }
        using (FileStream fs = File.Create(newName))
        {
            BinaryWriter fileOut = new BinaryWriter(fs);
            RecordAllFiles(fileOut, filePathStart, calledFromCP);
        }
    }
    /// <summary>
    /// Writes the "dir" tag, the directory name, the file count and each file's entry, then
    /// recurses into each subdirectory. A directory with no matching files still gets a record,
    /// with a count of zero.
    /// </summary>
    protected static void RecursiveRecordFileInfo(BinaryWriter fs, string newPath)
    {
        AnimNode.AddTextLine(fs, "dir");
        DirectoryInfo directoryInfo = new DirectoryInfo(newPath);
        AnimNode.AddTextLine(fs, directoryInfo.Name);

        FileInfo[] fileInfos;
        fileInfos = directoryInfo.GetFiles("*." + FileMan.extStatic);
        AnimNode.AddTextLine(fs, fileInfos.Length.ToString());
        if (fileInfos.Length > 0)
        {
            for (int i = 0; i < fileInfos.Length; i++)
            {
                SaveFileInfo(fs, fileInfos[i]);
            }
        }
        DirectoryInfo[] subDirInfos;
        subDirInfos = directoryInfo.GetDirectories("*");
        if (subDirInfos.Length > 0)
        {
            for (int i = 0; i < subDirInfos.Length; i++)
            {
                RecursiveRecordFileInfo(fs, subDirInfos[i].FullName);
            }
        }
    }
    /// <summary>
    /// Example: with fileByteStart at 40, a 25-byte file is written as offset 40 and size 25, which
    /// leaves the running offset at 65.
    /// </summary>
    private static void SaveFileInfo(BinaryWriter fs, FileInfo fileInfo)
    {
        AnimNode.AddTextLine(fs, Path.GetFileNameWithoutExtension(fileInfo.Name));
        AnimNode.AddTextLine(fs, fileByteStart.ToString());
        fileByteCount = (int)fileInfo.Length;
        AnimNode.AddTextLine(fs, fileByteCount.ToString());
        fileByteStart += fileByteCount;
    }
    /// <summary>
    /// Removes everything up to and including the first occurrence of startName from the path,
    /// resolves the rest through FileMan.GetFullFileNameStatic, and appends that file's whole
    /// content to the archive.
    /// </summary>
    private static void CopyFileData(string fileName, string startName, BinaryWriter bigFile)
    {
        int startIndex = fileName.IndexOf(startName);
        fileName = fileName.Remove(0, startIndex + startName.Length);
        string fullFileName = FileMan.GetFullFileNameStatic(fileName);
        FileStream fs = new FileStream(fullFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
        byte[] arrayIn = new byte[fs.Length];
        fs.Read(arrayIn, 0, arrayIn.Length);
        bigFile.Write(arrayIn, 0, arrayIn.Length);
        fs.Close();
        arrayIn = null;
    }
    /// <summary>
    /// Follows RecursiveRecordFileInfo's order of files first, then subdirectories. The table's
    /// offsets assume that no file's size changed between the two walks.
    /// </summary>
    protected static void RecursiveRecordFileData(BinaryWriter fs, string newPath, string newDirName, string startName)
    {
        DirectoryInfo directoryInfo = new DirectoryInfo(newPath);
        FileInfo[] fileInfos;
        fileInfos = directoryInfo.GetFiles("*." + FileMan.extStatic);
        if (fileInfos.Length > 0)
        {
            for (int i = 0; i < fileInfos.Length; i++)
            {
                string fname = Path.GetFileNameWithoutExtension(fileInfos[i].Name);
                CopyFileData(newPath + FileMan.pathSepStr + fname, startName, fs);
            }
        }
        DirectoryInfo[] subDirInfos;
        subDirInfos = directoryInfo.GetDirectories("*");
        if (subDirInfos.Length > 0)
        {
            for (int i = 0; i < subDirInfos.Length; i++)
            {
                RecursiveRecordFileData(fs, newPath + FileMan.pathSepStr + subDirInfos[i].Name,
                    subDirInfos[i].Name, startName);
            }
        }
    }

    public static BigFile LoadBigFile(string fnamePath, string startName)
    {
        // The stream is closed together with the reader in the overload below.
        FileStream fs = new FileStream(fnamePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        BinaryReader fileIn = new BinaryReader(fs);
        return LoadBigFile(fileIn, startName);
    }
    public static BigFile LoadBigFile(BinaryReader br, string startName)
    {
        // The reader is closed after parsing, so the returned object keeps all the data in memory.
        BigFile bigFile = LoadAndBuildBigFile(br);
        bigFile.nodeStartName = startName;
        br.Close();
        return bigFile;
    }
    private static void LoadFileInfo(BinaryReader sr, FileGroup fileGroup)
    {
        fileGroup.fileName = AnimNode.ReadString(sr);
        fileGroup.fileByteStart = AnimNode.ReadInt(sr);
        fileGroup.fileByteCount = AnimNode.ReadInt(sr);
    }
    /// <summary>
    /// Reads directory records until the end tag, linking files within each directory and
    /// directories in table order, then reads the size line and that many data bytes.
    /// </summary>
    protected static BigFile LoadAndBuildBigFile(BinaryReader sr)
    {
        BigFile bigFile = new BigFile();
        DirGroup dirGroupPrev = null;
        DirGroup dirGroup;
        bool done = false;
        int bigBufferSize = 0;
        while (done == false)
        {
            dirGroup = new DirGroup();
            // The head is set before its tag is read, so an empty table still leaves a head
            // DirGroup with no name and no files.
            if (bigFile.dirGroup == null) bigFile.dirGroup = dirGroup;
            string recordTag = AnimNode.ReadString(sr);
            if (recordTag == endOfTableString)
            {
                done = true;
                bigBufferSize = AnimNode.ReadInt(sr);
            }
            else
            {
                // The tag is not checked; whatever it holds, a directory name and a file count are
                // read next.
                dirGroup.dirName = AnimNode.ReadString(sr);
                int fileCount = AnimNode.ReadInt(sr);

                FileGroup fileGroup = null;
                FileGroup fileGroupPrev = null;
                FileGroup fileGroupBase = null;
                for (int i = 0; i < fileCount; i++)
                {
                    fileGroup = new FileGroup();
                    LoadFileInfo(sr, fileGroup);
                    if (fileGroupBase == null) fileGroupBase = fileGroup;
                    if (fileGroupPrev != null) fileGroupPrev.next = fileGroup;
                    fileGroupPrev = fileGroup;
                }
                dirGroup.fileGroup = fileGroupBase;

                if (dirGroupPrev != null) dirGroupPrev.next = dirGroup;
                dirGroupPrev = dirGroup;
            }
        }
        bigFile.byteArray = new ByteArray(bigBufferSize);
        sr.Read(bigFile.byteArray.array, 0, bigBufferSize);
        return bigFile;
    }

    /// <summary>
    /// Finds one file by path and sets the byte array's index, count and end to that file's slice.
    /// Returns false when the directory or the file is not listed.
    /// </summary>
    public static bool LoadWrap(BigFile bigFile, string fnamePath)
    {
        // Clearing the end first leaves an empty slice when the lookup fails.
        bigFile.byteArray.arrayGroupEnd = 0;

        int index = fnamePath.IndexOf(bigFile.nodeStartName);
        if (index > -1)
        {
            // The extra 1 skips the separator after nodeStartName. Example, with a backslash
            // separator and nodeStartName Anim: Data\Anim\Hero\run.xxa becomes Hero\run.xxa.
            fnamePath = fnamePath.Remove(0, index + bigFile.nodeStartName.Length + 1);
        }

        bool done = false;
        string dirStr = bigFile.nodeStartName;
        // Keeps only the last directory component. Hero\run.xxa leaves dirStr as Hero and the path
        // as run.xxa, while a bare file name keeps dirStr as nodeStartName.
        while (done == false)
        {
            index = fnamePath.IndexOf(FileMan.pathSepStr);
            if (index > -1)
            {
                dirStr = fnamePath.Substring(0, index);
                fnamePath = fnamePath.Remove(0, index + 1);
            }
            else
            {
                done = true;
            }
        }
        string fname = Path.GetFileNameWithoutExtension(fnamePath);

        done = false;
        DirGroup foundDir = bigFile.dirGroup;
        // Matching ignores case and takes the first directory with that name in depth-first order,
        // since the list holds names only.
        while (done == false && foundDir != null)
        {
            if (string.Compare(foundDir.dirName, dirStr, true) == 0)
            {
                done = true;
            }
            else
            {
                foundDir = foundDir.next;
            }
        }
        if (done == true)
        {
            bool foundFile = false;
            FileGroup fileGroup = foundDir.fileGroup;
            while (fileGroup != null && foundFile == false)
            {
                if (string.Compare(fileGroup.fileName, fname, true) == 0)
                {
                    foundFile = true;
                }
                else
                {
                    fileGroup = fileGroup.next;
                }
            }
            if (foundFile == true)
            {
                // Example: an entry at offset 10 with 30 bytes gives index 10, count 30 and end
                // 40.
                bigFile.byteArray.arrayCount = fileGroup.fileByteCount;
                bigFile.byteArray.arrayGroupEnd = fileGroup.fileByteStart + fileGroup.fileByteCount;
                bigFile.byteArray.arrayIndex = fileGroup.fileByteStart;
                return true;
            }
        }
        return false;
    }
}
