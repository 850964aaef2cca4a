using UnityEngine;

/// <summary>
/// Container for information about single tutorial slide that stores its title, main text, image, icon path, buttom next path, button title and an action for next button
/// </summary>
public class TutorialSlideInfo
{
    /// <summary>
    /// Title tag that will be searched in localization
    /// </summary>
    public string titleStringTag;

    /// <summary>
    /// Main text tag that will be searched in localization
    /// </summary>
    public string[] mainTextStringTags;

    /// <summary>
    /// Image path that will be loaded from Unity resources
    /// </summary>
    public string imagePath;

    /// <summary>
    /// Icon path that will be loaded from Unity resources
    /// </summary>
    public string iconPath;

    /// <summary>
    /// Button icon path that will be loaded from Unity resources
    /// </summary>
    public string buttonIconPath;

    /// <summary>
    /// Title tag that will be searched in localization for next button
    /// </summary>
    public string buttonTitleTag;

    /// <summary>
    /// Action for next button
    /// </summary>
    public string ButtonAction;

    /// <summary>
    /// Complete main text for slide
    /// </summary>
    public string MainText
    {
        get
        {
            string result = string.Empty;
            // A null tag array yields an empty string, and tags are joined with newlines and no
            // trailing one.
            for (int i = 0; mainTextStringTags != null && i < mainTextStringTags.Length; i++)
            {
                result += Localization.Localize(mainTextStringTags[i], "tutorial");

                // New line except last element
                if (i < mainTextStringTags.Length - 1)
                {
                    result += "\n";
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Title for slide
    /// </summary>
    public string Title
    {
        get
        {
            return Localization.Localize(titleStringTag, "tutorial");
        }
    }

    /// <summary>
    /// Image for slide
    /// </summary>
    public Texture2D Image
    {
        get
        {
            // Loaded again on every access, and null when the path is missing or is not a texture.
            return Resources.Load(imagePath) as Texture2D;
        }
    }

    /// <summary>
    /// Title icon for slide
    /// </summary>
    public Texture2D TitleIcon
    {
        get
        {
            return Resources.Load(iconPath) as Texture2D;
        }
    }

    /// <summary>
    /// Next button icon for slide
    /// </summary>
    public Texture2D ButtonIcon
    {
        get
        {
            return Resources.Load(buttonIconPath) as Texture2D;
        }
    }

    /// <summary>
    /// Next button title for slide
    /// </summary>
    public string ButtonTitle
    {
        get
        {
            return Localization.Localize(buttonTitleTag, "tutorial");
        }
    }
}
