/*
 * Keeps a fixed-size stack of playing cues that share one cue name: NewSound pushes a new cue
 * until max is reached, and DeleteSound stops the newest cue and pops it.
 */
using Microsoft.Xna.Framework.Audio;

public class LoopingCues
{
    public LoopingCues(int newMax, string newCueName)
    {
        max = newMax;
        cues = new Cue[max];

        cueName = newCueName;
        // -1 means no cue is playing; cueIndex always points at the newest cue.
        cueIndex = -1;
    }

    public void NewSound(GameObj parent)
    {
        if (cueIndex < max - 1)
        {
            // When the debug sound flag is on, no cue is added.
            if (parent.MidGameAccess.debugSoundOn)
                return;

            cueIndex++;
            cues[cueIndex] = parent.PlaySoundFull(cueName);
        }
    }

    public void DeleteSound()
    {
        if (cueIndex >= 0)
        {
            // The stopped cue stays in its slot until the next push overwrites it.
            cues[cueIndex].Stop(AudioStopOptions.AsAuthored);
            cueIndex--;
        }
    }

    protected int max;
    public int Max { get { return max; } }
    private int cueIndex;
    public int CueIndex { get { return cueIndex; } }

    protected string cueName;
    private Cue[] cues;
}
