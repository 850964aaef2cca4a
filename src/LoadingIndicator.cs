/*
 * Offers a loading indicator taking a color, with add, remove and progress calls; every body is
 * empty.
 */
using UnityEngine;

public class LoadingIndicator
{
    
    public LoadingIndicator(Color color)
    {
        
    }

    public void Add()
    {
        
    }

    public void Remove()
    {
        
    }

    public void SetProgress(float progress)
    {
        
    }
}
