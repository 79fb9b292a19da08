/*
 * Accumulates elapsed play time as hours, minutes and seconds, and saves or loads it as text
 * lines. AddStep feeds in milliseconds, and whole seconds roll up through AddSecond. The
 * sub-second remainder is kept only in memory, so a loaded time resumes at a whole second.
 */
using System.IO;
using EHelp;

namespace ClockClasses
{
    public class GamePlayTime
    {
        public int hours;
        public int minutes;
        public int seconds;

        float milliseconds;     // Purely internal, never saved

        public GamePlayTime()
        {

        }

        public void Reset()
        {
            hours = 0;
            minutes = 0;
            seconds = 0;
            milliseconds = 0;
        }

        /// <summary>
        /// Each whole 1000 milliseconds adds a second, and the leftover carries to the next call.
        /// </summary>
        public void AddStep( float newStep )
        {
            milliseconds += newStep;

            // Example: 250 left over plus a step of 1900 gives 2150, which adds two seconds and
            // keeps 150.
            while ( milliseconds >= 1000 )
            {
                milliseconds -= 1000;

                AddSecond();
            }
        }

        void AddSecond()
        {
            ++seconds;

            // Seconds and minutes roll over at 60; hours have no cap.
            if ( seconds == 60 )
            {
                seconds = 0;

                ++minutes;

                if ( minutes == 60 )
                {
                    minutes = 0;

                    ++hours;
                }
            }
        }

        //----------------------------------
        //-------     SAVING DATA          --------------
        //----------------------------------
        public void Save( FileStream fs, string saveTitle )
        {
            AnimNode.AddTextLine( fs, saveTitle );

            AnimNode.AddTextLine( fs, hours.ToString() );
            AnimNode.AddTextLine( fs, minutes.ToString() );
            AnimNode.AddTextLine( fs, seconds.ToString() );
        }
        public void Load( BinaryReader sr )
        {
            // Load must read in the same order that Save wrote: first the title line, which is
            // skipped here, then hours, minutes and seconds.
            AnimNode.ReadString( sr );     // Don't need this data

            hours = AnimNode.ReadIntInternational( sr );
            minutes = AnimNode.ReadIntInternational( sr );
            seconds = AnimNode.ReadIntInternational( sr );
        }

        public string GetDebugString()
        {
            return ( "hours: " + hours + "minutes: " + minutes + "seconds: " + seconds + "ms: " + milliseconds );
        }

        public string GetDisplayStringHours()
        {
            // Numbers are not padded, so 1 hour 2 minutes 5 seconds reads "1 : 2 :: 5".
            return ( hours + " : " + minutes + " :: " + seconds );
        }

        public string GetDisplayStringSeconds()
        {
            if ( hours > 0 )
            {
                return ( GetDisplayStringHours() );
            }

            return ( minutes + " :: " + seconds );
        }

    }
}
