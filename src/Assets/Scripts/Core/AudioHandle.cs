// A playing sound (no audio device here: nothing is ever playing).
public struct AudioHandle
{
    public bool IsPlaying()
    {
        return false;
    }

    public void Stop(bool fade)
    {
    }
}
