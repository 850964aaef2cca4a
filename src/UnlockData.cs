/*
 * Holds an integer unlock value; merging a cloud copy and a user copy keeps the larger of the two.
 */
using System;

public class UnlockData
{
    private int _unlockValue;

    public UnlockData()
    {}

    public UnlockData(UnlockData cloud, UnlockData user)
    {
        _unlockValue = Math.Max(cloud.UnlockValue, user.UnlockValue);
    }

    public int UnlockValue
    {
        get { return _unlockValue; }
        set { _unlockValue = value; }
    }
}
