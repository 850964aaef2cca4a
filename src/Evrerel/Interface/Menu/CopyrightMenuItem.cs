using UnityEngine;

namespace Evrerel.Interface.Menu
{
    public class CopyrightMenuItem : IMenuItem
    {
        private Control _control;
        private string _text;

        public CopyrightMenuItem(string text)
        {
            _text = text;
        }

        #region IMenuItem implementation

        void IMenuItem.Init(IMenuController controller, IMenuBuilder builder, Transform parent)
        {
            _control = builder.CreateWithFullPath<Control>("Prefabs/Interface/Menu/Copyright", parent, true);
            _control.GetChildRecursively<SpriteText>("Text").Text = Localization.Localize(_text, MenuUtils.LocalizationTag);
            _control.SetActive(false);
        }

        void IMenuItem.Open()
        {
        }

        void IMenuItem.Close()
        {
        }

        void IMenuItem.Update(IMenuController controller)
        {
        }

        /// <summary>
        /// Reports a height of -1 rather than a measured height; how that is used rests with the
        /// menu.
        /// </summary>
        float IMenuItem.Space => -1f;

        string IMenuItem.Name => "Copyright";

        Control IMenuItem.Control => _control;

        bool IMenuItem.IsEnabled { set { } }

        #endregion
    }
}
