using UnityEngine;

namespace Assets.UI.Base
{
    /// <summary>
    /// Manager on the root of a GUI_* form: refreshed each time the form is shown, and told of
    /// the clicks on its buttons and on the mascot.
    /// </summary>
    public interface IManager
    {
        void RefreshManager();

        void OnClick(GameObject obj);
    }
}
