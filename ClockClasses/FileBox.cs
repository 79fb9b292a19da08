/*
 * Lets the user pick or type a file name under a start folder with the keyboard, inside a TBox
 * that has Accept and Cancel child boxes. Each Update compares the keys down now with those down
 * in the last call, and each newly pressed key edits the typed name or moves through the current
 * folder's matching files and folders, which are read again from disk after each such key. The
 * state is split into startFilePath, a subfolder path partialPath below it and the typed name
 * partialFile, and every path property is built from these three. A caller runs Start before use,
 * calls Update and Draw each frame, and reads PathReady or Accepted before reading a path
 * property.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;

public class FileBox : TBox
{
    /// <summary>
    /// Set only by Enter in Update, once the name is not blank and, when testFileExists is set, the
    /// file exists; Start clears it.
    /// </summary>
    private bool pathReady;
    public bool PathReady
    {
        get
        {
            return pathReady;
        }
        set
        {
            pathReady = value;
        }
    }

    /// <summary>
    /// True only while the Accept box is on and the name passes the same existence test Enter uses;
    /// a read that returns true also turns inputParent.ON off.
    /// </summary>
    public bool Accepted
    {
        get
        {
            if (acceptBox.ON)
            {
                // When testFileExists is false, any name is accepted, even one for a file that does
                // not exist.
                if (!testFileExists || File.Exists(FullFilePath))
                {
                    inputParent.ON = false;
                    return true;                  
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Chooses what the text follows: fileChange shows the highlighted file, dirChange the
    /// highlighted folder, and with both false the typed name is shown. fileChange starts true so
    /// the first listing highlights a file.
    /// </summary>
    private bool fileChange = true;
    private bool dirChange;
    /// <summary>
    /// Positions in the file and folder lists of the last listing; Update wraps them back into
    /// range each time the lists are read again, since typing can shrink them.
    /// </summary>
    private int dirIndex;
    private int fileIndex;

    /// <summary>
    /// Name of the file highlighted in the last listing, read by PossiblePathNameNoExt; it is
    /// emptied whenever a folder is highlighted.
    /// </summary>
    private string possibleFileName = "";

    /// <summary>
    /// partialFile is the name as typed or completed; partialPath is the subfolder below
    /// startFilePath, which this class's own updates keep either empty or starting with a
    /// backslash, such as "\lvl\maps".
    /// </summary>
    private string partialFile;
    private string partialPath;

    protected string fileExt = "*";
    public string FileExt
    {
        get
        {
            return fileExt; 
        }
        set
        {
            // On a new extension the typed name is dropped and the text reset to a lone backslash,
            // while partialPath is kept.
            if (fileExt != value)
            {
                partialFile = "";
                Text = "\\";            
                fileExt = value;
            }
        }
    }

    /// <summary>
    /// When false, Enter and Accepted take any non-blank name; when true, the file at FullFilePath
    /// must exist.
    /// </summary>
    public bool testFileExists;

    public string PartialPath {
        get
        {
            return partialPath; 
        }
        set
        {
            partialPath = value; 
        }
    }

    /// <summary>
    /// Relative path with one leading backslash removed: partialPath "\lvl" and partialFile "a.txt"
    /// give "lvl\a.txt", and an empty partialPath gives just "a.txt".
    /// </summary>
    public string PartialPathName
    {
        get
        {
            string pathName = partialPath + "\\" + partialFile;
            if (pathName.Length > 0 && pathName[0] == '\\')
            {
                return pathName.Remove(0, 1);
            }
            return pathName;

        }
        set
        {
            // Splits at the last backslash: "lvl\maps\a.txt" gives partialPath "\lvl\maps", once a
            // backslash is put in front, and partialFile "a.txt"; a value with no backslash is all
            // file name with an empty partialPath.
            string file = value;
            string name = Path.GetDirectoryName(file);
            int last = file.LastIndexOf('\\');
            if (last < 0)
            {
                partialPath = "";
                partialFile = file;
            }
            else
            {
                string lastSegment = file.Substring(last);
                // The last segment is removed where it ends the string, not where its text
                // first appears.
                int i = file.LastIndexOf(lastSegment);
                partialPath = file.Remove(i, lastSegment.Length);
                if (partialPath.Length > 0 && partialPath[0] != '\\') 
                {
                    partialPath = "\\" + partialPath;                    
                }
                if (lastSegment.Length > 0 && lastSegment[0] == '\\')
                {
                    partialFile = lastSegment.Remove(0, 1);
                }
                else
                {
                    partialFile = lastSegment;                    
                }
                
            }
            // The shown text is rebuilt in lower case from the new parts, relative or full as
            // drawPartialOnly says.
            string t;
            if (drawPartialOnly)
            {
                t = PartialPath + "\\" + partialFile;
            }
            else
            {
                t = FullPath + "\\" + partialFile;
            }
            Text = t.ToLower();
        }
    }

    /// <summary>
    /// Same form as PartialPathName with the extension dropped: "\lvl" and "a.txt" give "lvl\a".
    /// </summary>
    public string PartialPathNameNoExt
    {
        get
        {
            string nameNoExt = Path.GetFileNameWithoutExtension(partialFile);
            string pathName = partialPath + "\\" + nameNoExt;
            if (pathName.Length > 0 && pathName[0] == '\\')
            {
                return pathName.Remove(0, 1);
            }
            return pathName; 
        }
    }

    /// <summary>
    /// Like PartialPathNameNoExt but for the highlighted file instead of the typed name; when
    /// possibleFileName is empty the result ends in a backslash, or is empty at the start folder.
    /// </summary>
    public string PossiblePathNameNoExt
    {
        get
        {
            string nameNoExt = Path.GetFileNameWithoutExtension(possibleFileName);
            string pathName = partialPath + "\\" + nameNoExt;
            if (pathName.Length > 0 && pathName[0] == '\\')
            {
                return pathName.Remove(0, 1);
            }
            return pathName;
        }
    }

    public string FileName
    {
        get
        {
            return partialFile;
        }
        set
        {
            partialFile = value;
        }
    }

    /// <summary>
    /// Absolute folder being listed; partialPath carries its own leading backslash, so "C:\game"
    /// and "\lvl" give "C:\game\lvl".
    /// </summary>
    public string FullPath
    {
        get
        {
            return startFilePath + partialPath;
        }
    }

    public string FullFilePath {
        get
        {
            return FullPath + "\\" + partialFile;
        }
    }

    public string StartFilePath
    {
        get
        {
            return startFilePath;
        }
        set
        {
            startFilePath = value;
        }
    }

    protected string startFilePath;

    /// <summary>
    /// drawPartialOnly picks whether the shown text starts at partialPath or at FullPath;
    /// startRestricted keeps GoBackDir from moving above startFilePath.
    /// </summary>
    public bool drawPartialOnly = true;
    public bool startRestricted = true;

    /// <summary>
    /// Keys down at the end of the last Update; only keys missing from it count as new presses.
    /// </summary>
    private Keys[] oldPressedKeys;

    private TBox acceptBox;
    private TBox cancelBox;

    /// <summary>
    /// Vertical step between this box, the Accept box and the Cancel box when drawn.
    /// </summary>
    private static float subY = -30;

    /// <summary>
    /// RGB parts from 0 to 1, so this is cyan.
    /// </summary>
    private static Vector3 partialFileColor = new Vector3(0, 1, 1);

    public FileBox(string newFilePath, string newFileName, string newFileExt,
        Vector2 newPos, Vector3 newColor, BitmapFont newFont, BEffect newSquare)
        : base("", newPos, newColor, newFont, newSquare)
    {
        takeMouse = false;
        partialFile = "";
        partialPath = "";
        // GetFullPath turns a relative start folder into an absolute one, resolved against the
        // process's current directory.
        newFilePath = System.IO.Path.GetFullPath(newFilePath);
        if (newFilePath != "")
        {
            startFilePath = newFilePath;
        }

        // An empty extension keeps the default "*", which matches any extension in the search
        // pattern.
        if (newFileExt != "")
        {
            fileExt = newFileExt;
        }

        // Field initializers run before this body, so drawPartialOnly is true here and t starts as
        // the empty partialPath plus a backslash.
        string t;
        if (drawPartialOnly)
        {
            t = partialPath + "\\";
        }
        else
        {
            t = FullPath + "\\";
        }

        if (newFileName != "")
        {
            // For example "level1" and "txt" give "level1.txt".
            partialFile = partialFile + newFileName + "." + newFileExt;
            t += partialFile;
        }
        else
        {
            partialFile = "";
        }
        
        Text = t.ToLower();

        acceptBox = new TBox("Accept", new Vector2(), TBox.buttonColor, newFont, newSquare);
        cancelBox = new TBox("Cancel", new Vector2(), TBox.buttonColor, newFont, newSquare);

        Child = acceptBox;
        cancelBox.Parent = this;

        // Snapshot of keys already held, so a key held while the box is built does not count as
        // pressed in the first Update.
        oldPressedKeys = Keyboard.GetState().GetPressedKeys();

    }

    /// <summary>
    /// Prepares a new pick: clears the result and both buttons, and puts both list positions at the
    /// first entry in file mode; partialPath, partialFile and startFilePath keep their values.
    /// </summary>
    public void Start()
    {
        pathReady = false;
        acceptBox.ON = false;
        cancelBox.ON = false;
        dirIndex = 0;
        fileIndex = 0;
        fileChange = true;
    }

    /// <summary>
    /// Cancel and Escape both end the box through here.
    /// </summary>
    public void End()
    {        
        inputParent.ON = false;
    }

    /// <summary>
    /// Leaves the current folder. When startRestricted is set, it cannot go above startFilePath
    /// because partialPath is already empty there; otherwise startFilePath itself moves up. It
    /// always asks the caller to clear the typed name.
    /// </summary>
    private void GoBackDir(ref bool clear)
    {
        bool atStartFolder = partialPath == "";
        if (!startRestricted || !atStartFolder)
        {
            // At a drive root such as "C:\", GetPathRoot returns FullPath itself, so nothing
            // moves, but the name is still cleared.
            if (Path.GetPathRoot(FullPath) != FullPath)
            {
                string path = FullPath;
                string parentDir = Path.GetDirectoryName(FullPath);
                int last = path.LastIndexOf('\\');
                // The last segment of FullPath, with its backslash, for example "\lvl", is removed
                // from the end of partialPath. At the start folder there is none to remove, so the
                // start folder becomes its parent.
                if (atStartFolder)
                {
                    startFilePath = parentDir;
                }
                else
                {
                    string toRemove = path.Substring(last);
                    // For example, partialPath "\lvl\maps" under "C:\game" has FullPath
                    // "C:\game\lvl\maps" and toRemove "\maps", so partialPath becomes "\lvl".
                    int i = partialPath.LastIndexOf(toRemove);
                    partialPath = partialPath.Remove(i, toRemove.Length);
                }
            }
            
        }
        clear = true;
    }

    /// <summary>
    /// Gives the typed name the box's extension when they differ. Path.GetExtension includes the
    /// dot, so "map.TXT" or "map" with fileExt "txt" become "map.txt"; an empty name or extension
    /// is left alone.
    /// </summary>
    private void SetProperExt()
    {
        if (fileExt != "" && partialFile != "")
        {
            string ext = Path.GetExtension(partialFile);
            if (ext != fileExt)
            {
                string theFile = Path.GetFileNameWithoutExtension(partialFile);
                partialFile = theFile + "." + fileExt;
            }
        }

    }

    /// <summary>
    /// Runs the base box and both buttons, then handles each key not down in the last call, in the
    /// order GetPressedKeys gives them; modifier keys, lock keys, brackets, comma, semicolon,
    /// quotes, plus, Home, End, Insert and print keys add nothing and cause no listing. Returns
    /// true when any key caused a listing or was Escape.
    /// </summary>
    public override bool Update(GameMouse gameMouse)
    {
        base.Update(gameMouse);
        acceptBox.Update(gameMouse);
        cancelBox.Update(gameMouse);

        // A pressed Cancel box ends the box, but the keys below are still handled in this same
        // call.
        if (cancelBox.ON)
        {
            End();            
        }

        

        bool used = false;

        KeyboardState keyboardState = Keyboard.GetState();

        Keys[] pressedKeys = keyboardState.GetPressedKeys();
        if (pressedKeys.Length > 0)
        {
            for (int i = 0; i < pressedKeys.Length; i++)
            {
                bool newly = true;
                // A key is new only if absent from the last call's snapshot, so holding a key adds
                // its character once.
                for (int x = 0; x < oldPressedKeys.Length; x++)
                {
                    if (pressedKeys[i] == oldPressedKeys[x])
                    {
                        newly = false;
                    }
                }
                if (newly)
                {
                    // clear empties the typed name after this key's listing is done; change asks
                    // for the folder to be listed again and the text rebuilt.
                    bool clear = false;
                    bool change = false;
                    if (pressedKeys[i] == Keys.Enter)
                    {
                        change = true;
                        // ".." as a name means the parent folder, the same as Left on an empty
                        // name.
                        if (partialFile == "..")
                        {
                            GoBackDir(ref clear);
                        }
                        else if (partialFile != "" && partialFile != " ")
                        {
                            SetProperExt();
                            
                            // The extension is set first, so the existence test and FullFilePath
                            // both use the corrected name.
                            if (!testFileExists || File.Exists(FullFilePath))
                            {
                                pathReady = true;                                
                            }
  
                        }

                    }
                    else if (pressedKeys[i] == Keys.Escape)
                    {
                        // Escape causes no listing, since change stays false.
                        End();
                        used = true;
                    }
                    else if (pressedKeys[i] == Keys.Delete)
                    {
                        clear = true;
                        change = true;
                    }
                    else if (pressedKeys[i] == Keys.Up || pressedKeys[i] == Keys.Down)
                    {
                        // Up and Down only choose file mode here; the step through the file list
                        // happens after the listing below.
                        fileChange = true;
                        dirChange = false;
                        change = true;
                    }
                    else if (pressedKeys[i] == Keys.PageUp || pressedKeys[i] == Keys.PageDown)
                    {
                        // PageUp and PageDown likewise only choose folder mode here.
                        dirChange = true;
                        fileChange = false;
                        change = true;
                    }
                    else if (pressedKeys[i] == Keys.Left)
                    {
                        // Left clears a typed name first; only a second Left, on the empty name,
                        // moves up a folder.
                        if (partialFile == "")
                        {
                            GoBackDir(ref clear);
                        }
                        else
                        {
                            clear = true;
                        }                        
                        change = true;                        
                    }
                    else if (pressedKeys[i] == Keys.Right || pressedKeys[i] == Keys.Tab)
                    {
                        // Right and Tab only ask for a listing, which then completes the name from
                        // the highlighted file or folder, or enters that folder.
                        change = true;
                    }
                    else if ((keyboardState.IsKeyDown(Keys.LeftShift) ||
                        Keyboard.GetState().IsKeyDown(Keys.RightShift)) &&
                        pressedKeys[i] == Keys.OemMinus)
                    {
                        // Shift with minus adds "_" and Shift with 8 adds "*"; the "*" acts as a
                        // wildcard in the search patterns below.
                        change = true;
                        partialFile += "_";
                    }
                    else if ((keyboardState.IsKeyDown(Keys.LeftShift) ||
                        Keyboard.GetState().IsKeyDown(Keys.RightShift)) &&
                        pressedKeys[i] == Keys.D8)
                    {
                        change = true;
                        partialFile += "*";
                    }
                    else if (pressedKeys[i] != Keys.OemComma &&
                        pressedKeys[i] != Keys.OemSemicolon &&
                        pressedKeys[i] != Keys.OemQuotes &&
                        pressedKeys[i] != Keys.OemMinus &&
                        pressedKeys[i] != Keys.OemPlus &&
                        pressedKeys[i] != Keys.LeftWindows &&
                        pressedKeys[i] != Keys.RightWindows &&
                        pressedKeys[i] != Keys.LeftAlt &&
                        pressedKeys[i] != Keys.LeftControl &&
                        pressedKeys[i] != Keys.RightAlt &&
                        pressedKeys[i] != Keys.RightControl &&
                        pressedKeys[i] != Keys.RightShift &&
                        pressedKeys[i] != Keys.LeftShift &&
                        pressedKeys[i] != Keys.CapsLock &&
                        pressedKeys[i] != Keys.Home &&
                        pressedKeys[i] != Keys.Insert &&
                        pressedKeys[i] != Keys.NumLock &&
                        pressedKeys[i] != Keys.OemCloseBrackets &&
                        pressedKeys[i] != Keys.OemOpenBrackets &&
                        pressedKeys[i] != Keys.Scroll &&
                        pressedKeys[i] != Keys.Print &&
                        pressedKeys[i] != Keys.PrintScreen &&
                        pressedKeys[i] != Keys.End)
                    {
                        // Keys.D0 to Keys.D9 run in order, so for example D7 - D0 gives "7".
                        if (pressedKeys[i] >= Keys.D0 && pressedKeys[i] <= Keys.D9)
                        {
                            change = true;
                            int digit = (int)pressedKeys[i] - (int)Keys.D0;
                            partialFile += digit.ToString();
                        }
                        else if (pressedKeys[i] == Keys.Space)
                        {
                            change = true;
                            partialFile += " ";
                        }
                        else if (pressedKeys[i] != Keys.OemQuestion &&
                            pressedKeys[i] != Keys.OemPipe)
                        {
                            // OemQuestion and OemPipe never get here, so they add nothing.
                            if (pressedKeys[i] == Keys.OemPeriod)
                            {
                                change = true;
                                partialFile += ".";
                            } 
                            else if (pressedKeys[i] == Keys.Back)
                            {
                                change = true;
                                
                                // Backspace on an empty name removes nothing but still causes a
                                // listing.
                                int fileL = partialFile.Length;
                                if (fileL > 0)
                                {
                                    partialFile = partialFile.Remove(fileL - 1, 1);
                                }
                            }
                            else
                            {
                                change = true;
                                // Other keys add their enum name only where it is one letter, so
                                // keys such as F1 or OemTilde add nothing.
                                if (pressedKeys[i].ToString().Length == 1)
                                {
                                    // Letter key names are upper case, such as "A", so the typed
                                    // name holds upper-case letters while the shown text is
                                    // lowered.
                                    partialFile += pressedKeys[i].ToString();
                                }
                            }
                            
                        }
                    }

                    if (change)
                    {
                        used = true;

                        // The current folder is read again on each change. Files match partialFile
                        // + "*." + fileExt and folders partialFile + "*", so a typed "MA" with
                        // fileExt "txt" gives "MA*.txt" and "MA*".
                        DirectoryInfo dir = new DirectoryInfo(FullPath);
                        Console.Write(FullPath);
                        Console.WriteLine();
                        FileInfo[] files = dir.GetFiles(partialFile + "*." + fileExt);
                        DirectoryInfo[] dirs = dir.GetDirectories(partialFile + "*");
                        // Wraps dirIndex into the folder list, which may have changed since the
                        // last listing; with no folders it ends at 0.
                        if (dirIndex < 0)
                        {
                            dirIndex = dirs.Length - 1;
                        }
                        else if (dirIndex >= dirs.Length)
                        {
                            dirIndex = 0;
                        }
                        if (files.Length > 0)
                        {                           
                            // Up steps back and wraps from the first file to the last: with 3
                            // files, 0 goes to -1 and then 2.
                            if (pressedKeys[i] == Keys.Up)
                            {
                                fileIndex--;
                                if (fileIndex >= files.Length)
                                {
                                    fileIndex = 0;
                                }
                                else if (fileIndex < 0)
                                {
                                    fileIndex = files.Length - 1;
                                }
                                fileChange = true;
                                dirChange = false;
                            }
                            else if (pressedKeys[i] == Keys.Down)
                            {
                                // Down steps forward and wraps: with 3 files, 2 goes to 3 and then
                                // 0.
                                fileIndex++;
                                if (fileIndex >= files.Length)
                                {
                                    fileIndex = 0;
                                }
                                else if (fileIndex < 0)
                                {
                                    fileIndex = files.Length - 1;
                                }
                                fileChange = true;
                                dirChange = false;
                            }
                            else
                            {
                                // Any other key only pulls fileIndex back into range, since typing
                                // may have shrunk the list.
                                if (fileIndex >= files.Length)
                                {
                                    fileIndex = 0;
                                }
                                else if (fileIndex < 0)
                                {
                                    fileIndex = files.Length - 1;
                                }
                                // File mode holds unless folder mode was chosen; in it, Tab or
                                // Right copies the highlighted file's name into the typed name.
                                if (fileChange || !dirChange)
                                {
                                    fileChange = true;
                                    if (pressedKeys[i] == Keys.Tab ||
                                        pressedKeys[i] == Keys.Right)
                                    {
                                        partialFile = files[fileIndex].Name;
                                    }
                                }       
                            }                           
                            
                        }
                        else
                        {
                            // With no matching files, the file highlight is dropped so
                            // files[fileIndex] is never read.
                            fileChange = false;
                        }
                        // In file mode the text shows the highlighted file in lower case, while
                        // partialFile keeps the typed name until Tab or Right; the file names are
                        // also written to the console.
                        if (fileChange)
                        {
                            string t;
                            if (drawPartialOnly)
                            {
                                t = PartialPath + "\\" + files[fileIndex].Name;
                            }
                            else
                            {
                                t = FullPath + "\\" + files[fileIndex].Name;
                            }
                            possibleFileName = files[fileIndex].Name;
                            Text = t.ToLower();

                            for (int a = 0; a < files.Length; a++)
                            {
                                Console.Write(files[a].Name);
                                Console.WriteLine();
                            }
                        }
                        if (dirs.Length > 0)
                        {
                            // PageUp and PageDown step through folders with wrap, as Up and Down
                            // do with files, and switch to folder mode.
                            if (pressedKeys[i] == Keys.PageUp)
                            {
                                dirIndex--;
                                if (dirIndex < 0)
                                {
                                    dirIndex = dirs.Length - 1;
                                }
                                dirChange = true;
                                fileChange = false;
                            }
                            else if (pressedKeys[i] == Keys.PageDown)
                            {
                                dirIndex++;
                                if (dirIndex >= dirs.Length)
                                {
                                    dirIndex = 0;
                                }
                                dirChange = true;
                                fileChange = false;
                            }
                            else
                            {
                                if (dirIndex >= dirs.Length)
                                {
                                    dirIndex = dirs.Length - 1;
                                    dirChange = true;
                                }

                                // Tab or Right in folder mode works in two steps: a name other
                                // than the highlighted folder's is completed to it, and a name
                                // equal to it enters the folder. With a folder "maps" and typed
                                // "MA", the first Tab sets "maps" and the second makes partialPath
                                // end in "\maps"; the test is case-sensitive, so a completed name
                                // is needed.
                                if (dirChange && (pressedKeys[i] == Keys.Tab ||
                                       pressedKeys[i] == Keys.Right))
                                {
                                    dirChange = true;
                                    if (partialFile == dirs[dirIndex].Name)
                                    {
                                        // Entering clears the typed name and leaves folder mode,
                                        // so the next listing starts over in the new folder.
                                        partialPath = partialPath + "\\" + dirs[dirIndex].Name;
                                        string t;
                                        if (drawPartialOnly)
                                        {
                                            t = PartialPath;
                                        }
                                        else
                                        {
                                            t = FullPath;
                                        }
                                        possibleFileName = "";
                                        Text = t.ToUpper();
                                        partialFile = "";
                                        dirChange = false;
                                    }
                                    else
                                    {
                                        partialFile = dirs[dirIndex].Name;
                                    }
                                    
                                    
                                }
                                                 
                            }
                          
                        }
                        else
                        {
                            // With no matching folders folder mode is dropped, so dirs[dirIndex]
                            // is never read.
                            dirChange = false;
                        }
                        // In folder mode the text shows the highlighted folder in upper case,
                        // which sets folders apart from files, and possibleFileName is emptied.
                        if (dirChange)
                        {
                            string t;
                            if (drawPartialOnly)
                            {
                                t = PartialPath + "\\" + dirs[dirIndex].Name;
                            }
                            else
                            {
                                t = FullPath + "\\" + dirs[dirIndex].Name;
                            }
                            possibleFileName = "";
                            Text = t.ToUpper();

                            for (int a = 0; a < dirs.Length; a++)
                            {
                                Console.Write(dirs[a].Name);
                                Console.WriteLine();                                
                            }
                        }
                        // The name is emptied only after this key's lists were read, so they still
                        // used the old name, though FullPath already reflects any GoBackDir.
                        if (clear)
                        {
                            partialFile = "";
                        }
                        // With neither list highlighted, the text shows the typed name in lower
                        // case.
                        if (!fileChange && !dirChange)
                        {
                            string t;
                            if (drawPartialOnly)
                            {
                                t = PartialPath + "\\" + partialFile;
                            }
                            else
                            {
                                t = FullPath + "\\" + partialFile;
                            }
                            Text = t.ToLower();
                        }
                    }
                }
            }           
                     
        }
        
        // Saved for the next call's new-key test even when no key was pressed.
        oldPressedKeys = pressedKeys;
        return used;
    }

    /// <summary>
    /// Draws the typed name from partialPath and partialFile rather than Text, in upper case in
    /// folder mode and lower case otherwise, then places the Accept box at Pos.Y - 30 and the
    /// Cancel box at Pos.Y - 60 and draws them.
    /// </summary>
    public override void Draw(GraphicsDeviceManager graphics, GameMouse gameMouse)
    {
        base.Draw(graphics, gameMouse);
        Vector2 screenPos = this.PosToScreen(graphics);

        string actualText;
        if (drawPartialOnly)
        {
            actualText = PartialPath + "\\" + partialFile;

        }
        else
        {
            actualText = FullPath + "\\" + partialFile;
        }

        if (dirChange)
        {            
            actualText = actualText.ToUpper();
        }
        else
        {
            actualText = actualText.ToLower();
        }

        font.DrawString(actualText, screenPos,
          new Color(partialFileColor), 0, 1.0f, Vector2.Zero);        

        BEffect.ResetGraphics(graphics);

        acceptBox.Pos = new Vector2(Pos.X, Pos.Y + subY);
        acceptBox.Draw(graphics, gameMouse);
        cancelBox.Pos = new Vector2(acceptBox.Pos.X, acceptBox.Pos.Y + subY);
        cancelBox.Draw(graphics, gameMouse);
    
    }
}
