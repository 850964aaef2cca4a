using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;

/// <summary>
/// Page indicator that is basically a set of dots, with one of them representing which page we are on
/// </summary>
public class PageIndicator : Control
{
    /// <summary>
    /// List of hidden off indicators
    /// </summary>
    private List<GameObject> hiddenPageIndicators;
    
    /// <summary>
    /// Visible page indicator
    /// </summary>
    private GameObject visiblePageIndicator;

    /// <summary>
    /// Space between the indicators
    /// </summary>
    public float space;
    
    // ---

    /// <summary>
    /// Number of pages
    /// </summary>
    private int m_pageCount;
    public int pageCount
    {
        get
        {
            return
                m_pageCount;
        }
        set
        {
            if (m_pageCount != value)
            {
                // Set page count
                m_pageCount = value;

                // Destroy hidden indicators
                if (hiddenPageIndicators != null)
                {
                    foreach (GameObject hidden in hiddenPageIndicators)
                    {
                        // Destroyed immediately rather than at frame end, so the old dots no
                        // longer exist by the time the new ones are created.
                        DestroyImmediate(hidden);
                    }
                }
                hiddenPageIndicators = new List<GameObject>();

                // If page count is non-zero - White dot for the visible indicator
                if (m_pageCount > 0 && visiblePageIndicator == null)
                {
                    visiblePageIndicator = (GameObject) Instantiate(Resources.Load("Prefabs/Interface/Tutorial/PageDotActive"));
                    visiblePageIndicator.transform.parent = transform;
                }

                // Instantiate gray dots for the remaining ones
                if (m_pageCount > 1)
                {
                    // One inactive dot per page other than the current one, so count - 1 dots.
                    for (int i = 0; i < m_pageCount - 1; i++)
                    {
                        GameObject gameObject = (GameObject)Instantiate(Resources.Load("Prefabs/Interface/Tutorial/PageDotInactive"));
                        gameObject.transform.parent = transform;

                        // Add to the hidden dots stack
                        hiddenPageIndicators.Add(gameObject);
                    }
                }

                // Apply style to the page indicator
                UIUtils.ChangeStyleRecursively(transform, Styles.Instance.ColorByKey, Styles.Instance.FontSizeByKey);
            }
        }
    }

    /// <summary>
    /// Active page
    /// </summary>
    private int m_curPage;
    public int curPage
    {
        get
        {
            return
                m_curPage;
        }
        set
        {
            // Dots are moved only on the next OnLayout; setting this alone does not move them.
            m_curPage = value;
        }
    }

    /// <summary>
    /// Re-locate indicators on screen
    /// </summary>
    public override void OnLayout()
    {
        // Dots are centred on the control. Example: with 3 pages and spacing s, they sit at -s, 0
        // and +s scaled by PixelScale. The hidden list skips the current page, so dots to its
        // right use index i-1.
        for (int i = 0; i < m_pageCount; i++)
        {
            // Visible page indicator
            if (i == m_curPage)
            {
                // We don't want to update if page indicator hasn't been created yet
                if (visiblePageIndicator != null)
                {
                    visiblePageIndicator.transform.localPosition = new Vector3((i - (m_pageCount - 1) / 2f) * space * PixelScale, 0f, 0f);                    
                }
            }
            // Hidden indicators that are on the right from visible one
            else if (i > m_curPage)
            {
                // 0 is visible, so the rest should have different index
                if (hiddenPageIndicators.Count > i - 1)
                {
                    hiddenPageIndicators[i - 1].transform.localPosition = new Vector3((i - (m_pageCount - 1) / 2f) * space * PixelScale, 0f, 0f);
                }
            }
            // Hidden indicators that are on the left from visible one
            else
            {
                // As long as nothing is wrong, that should be always true 
                if (hiddenPageIndicators.Count > i)
                {
                    hiddenPageIndicators[i].transform.localPosition = new Vector3((i - (m_pageCount - 1) / 2f) * space * PixelScale, 0f, 0f);
                }
            }                        
        }
    }
}
