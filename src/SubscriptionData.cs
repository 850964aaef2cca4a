/*
 * Holds one integer subscription value; the two-argument constructor merges a cloud copy and a
 * user copy by keeping the larger value.
 */
using System;

public class SubscriptionData
{
    private int _subscriptionValue;

    public SubscriptionData()
    {}

    public SubscriptionData(SubscriptionData cloud, SubscriptionData user)
    {
        _subscriptionValue = Math.Max(cloud.SubscriptionValue, user.SubscriptionValue);
    }

    public int SubscriptionValue
    {
        get { return _subscriptionValue; }
        set { _subscriptionValue = value; }
    }
}
