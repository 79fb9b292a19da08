/*
 * Builds the next copy name for a name by bumping a number kept after a "__" marker.
 * SetStringNumber reads the current number with FindNumber, adds one, and SetNumber replaces
 * everything from the marker on with the marker and the new number. For example, "arm" has no
 * marker, counts as 1 and becomes "arm__2", while "arm__2" becomes "arm__3".
 */
using System;
using System.Collections.Generic;

namespace LowLevel
{
    public class NodeNumber
    {
        protected static string mark = "__";
        protected static int markLength = NodeNumber.mark.Length;

        protected static int FindNumber(string tempName)
        {
            int num = 1;
            // Only the first marker counts, so "a__b__3" has a suffix containing a letter, counts
            // as 1, and SetNumber turns it into "a__2".
            int markIndex = tempName.IndexOf(NodeNumber.mark);
            if (markIndex > -1)
            {
                string numString = tempName.Substring(markIndex + NodeNumber.markLength);
                // Should convert entirely to lowercase. Lowercase is easier!
                numString = numString.ToLower();
                // Check if it is invalid.
                char[] charArray = numString.ToCharArray();
                for (int i = 0; i < charArray.Length; ++i)
                {
                    if (charArray[i] >= 'a' && charArray[i] <= 'z')
                    {
                        return 1;
                    }
                }
                // Anything after the marker that is not a letter goes to Convert.ToInt32, which
                // throws on other characters; an empty suffix counts as 1.
                if (numString.Length > 0)
                {
                    num = Convert.ToInt32(numString);
                }
            }

            return num;
        }
        protected static void SetNumber(ref string tempName, int number)
        {
            int markIndex = tempName.IndexOf(NodeNumber.mark);
            if (markIndex > -1)
            {
                // Drops the marker and all text after it before the new suffix is added.
                tempName = tempName.Remove(markIndex, tempName.Length - markIndex);
            }
            tempName = tempName + NodeNumber.mark + number;
        }
        public static string SetStringNumber(string copyFrom)
        {
            int foundNumber = NodeNumber.FindNumber(copyFrom);

            foundNumber++;

            string newName = copyFrom;

            NodeNumber.SetNumber(ref newName, foundNumber);
            return newName;
        }
    }
}
