/*
 * Saves the current scene when a chosen key is newly pressed. With Shift held, it saves a numbered
 * copy instead, such as "level__2.scn" next to "level.scn". EasySaverEditor reads the file name
 * from the editor and saves the scene itself, while EasySaver only rewrites the caller's path
 * string and leaves the saving to the caller. Both keep an iteration counter that each Shift-save
 * raises by one and that UpdateIteration resets from an existing file name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

public class EasySaverEditor
{
    protected Keys selectKey;
    protected LowGame editor;

    protected string iterationMark = "__";

    public int iteration = 1;

    public EasySaverEditor(LowGame newEditor, Keys newKey)
    {
        editor = newEditor;
        selectKey = newKey;
    }

    /// <summary>
    /// Returns true whenever the key was newly pressed, even when no file is set and nothing is
    /// saved.
    /// </summary>
    public bool Update()
    {
        if (editor.NewKeyPressed(selectKey) == true)
        {

            if (editor.currentFileSet == true)
            {


                if (Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Keys.LeftShift) == true ||
                    Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Keys.RightShift) == true)
                {
                    string ext = System.IO.Path.GetExtension(editor.currentFileName.Text);
                    string fileName =  System.IO.Path.GetFileName(editor.currentFileName.Text);
                    string fileNameOnly = System.IO.Path.GetFileNameWithoutExtension(editor.currentFileName.Text);
                    string totalStr = System.IO.Path.GetFullPath(editor.currentFileName.Text);
                    // Only the file name at the end of the full path is removed, so a folder with
                    // the same name is kept.
                    string startStr = totalStr.Remove(totalStr.Length - fileName.Length);

                    // Strips the old "__N" suffix before adding the next one. At iteration 1 the
                    // name is taken as having no suffix, unless it ends in "__0" or "__1", which
                    // leave the iteration at 1.
                    if (iteration > 1 || System.Text.RegularExpressions.Regex.IsMatch(fileNameOnly, iterationMark + "[01]$"))
                    {
                        int markIndex = fileNameOnly.LastIndexOf(iterationMark);
                        int fileLength = fileNameOnly.Length;
                        if (markIndex > -1)
                        {
                            // Everything from the last "__" onward is cut, so with the counter
                            // past 1 "my__level__3" becomes "my__level", and "my__level" becomes
                            // "my".
                            fileNameOnly = fileNameOnly.Remove(markIndex, fileLength - markIndex);
                        }

                    }

                    // Trace: iteration 1 with "level" gives "level__2"; the next Shift-save strips
                    // "__2" and gives "level__3".
                    iteration++;
                    fileNameOnly = fileNameOnly + iterationMark + iteration.ToString();

                    string fullName = startStr + fileNameOnly + ext;

                    editor.SaveSceneOnly(fullName);
                }
                else
                {
                    editor.SaveSceneOnly(editor.currentFileName.Text);
                }
            }

            return (true);
        }

        return false;
    }

    public void UpdateIteration(string pathName)
    {
        string fileNameOnly = System.IO.Path.GetFileNameWithoutExtension(pathName);

        // A name without the mark leaves the counter at 1. Otherwise the text after the last "__"
        // must be an integer or Convert.ToInt32 throws; "level__4" sets 4, while "level__0" or a
        // negative number leaves 1.
        iteration = 1;

        int markIndex = fileNameOnly.LastIndexOf(iterationMark);
        if (markIndex > -1)
        {
            string iterationStr = fileNameOnly.Substring(markIndex);
            iterationStr = iterationStr.Remove(0, iterationMark.Length);
            int parsedIteration = Convert.ToInt32(iterationStr);
            if (parsedIteration > 0)
            {
                iteration = parsedIteration;
            }
        }

    }
}


public class EasySaver
{
    protected Keys selectKey;
    protected LowGame editor;

    protected string iterationMark = "__";

    public int iteration = 1;

    public EasySaver(LowGame newEditor, Keys newKey)
    {
        editor = newEditor;
        selectKey = newKey;
    }

    /// <summary>
    /// saveStr is both input and output. Only a Shift press with a file set replaces it with the
    /// numbered path; otherwise it comes back unchanged and the caller decides whether to save.
    /// </summary>
    public bool Update(bool currentFileSet, ref string saveStr)
    {
        if (editor.NewKeyPressed(selectKey) == true)
        {

            if (currentFileSet == true)
            {


                if (Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Keys.LeftShift) == true ||
                    Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Keys.RightShift) == true)
                {
                    string ext = System.IO.Path.GetExtension(saveStr);
                    string fileName = System.IO.Path.GetFileName(saveStr);
                    string fileNameOnly = System.IO.Path.GetFileNameWithoutExtension(saveStr);
                    string totalStr = System.IO.Path.GetFullPath(saveStr);
                    // The folder part with its trailing separator, found by cutting the file name
                    // off the end of the full path.
                    string startStr = totalStr.Remove(totalStr.Length - fileName.Length);

                    // Suffix handling matches EasySaverEditor.Update.
                    if (iteration > 1 || System.Text.RegularExpressions.Regex.IsMatch(fileNameOnly, iterationMark + "[01]$"))
                    {
                        int markIndex = fileNameOnly.LastIndexOf(iterationMark);
                        int fileLength = fileNameOnly.Length;
                        if (markIndex > -1)
                        {
                            fileNameOnly = fileNameOnly.Remove(markIndex, fileLength - markIndex);
                        }

                    }

                    iteration++;
                    fileNameOnly = fileNameOnly + iterationMark + iteration.ToString();

                    // A relative input path comes back absolute, because the folder part comes
                    // from GetFullPath.
                    saveStr = startStr + fileNameOnly + ext;
                }
            }

            return (true);
        }

        return false;
    }

    public void UpdateIteration(string pathName)
    {
        string fileNameOnly = System.IO.Path.GetFileNameWithoutExtension(pathName);

        iteration = 1;

        // Parsing matches EasySaverEditor.UpdateIteration.
        int markIndex = fileNameOnly.LastIndexOf(iterationMark);
        if (markIndex > -1)
        {
            string iterationStr = fileNameOnly.Substring(markIndex);
            iterationStr = iterationStr.Remove(0, iterationMark.Length);
            int parsedIteration = Convert.ToInt32(iterationStr);
            if (parsedIteration > 0)
            {
                iteration = parsedIteration;
            }
        }
    }
}
