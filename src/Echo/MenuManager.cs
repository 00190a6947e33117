using System.Collections.Generic;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Shows one of its pages at a time with the header items that page asks for. Every page left
    /// through OpenPage is kept in a history, so PreviousPage goes back the way the user came.
    /// </summary>
    public abstract class MenuManager<TPage> : MonoBehaviour where TPage : MenuPage
    {
        [Header("Pages")]
        [SerializeField] private List<TPage> _pages = new List<TPage>();
        [SerializeField] private int _startPage;

        [Header("Popups")]
        public Popup defaultPopup;

        private readonly Stack<int> _history = new Stack<int>();
        private int _currentPage = -1;

        protected virtual void Awake()
        {
            ShowPage(_startPage);
        }

        public void OpenPage(int index)
        {
            if (index == _currentPage || !CanLeavePage())
            {
                return;
            }

            if (_currentPage >= 0)
            {
                _history.Push(_currentPage);
            }

            ShowPage(index);
        }

        public void PreviousPage()
        {
            if (_history.Count == 0 || !CanLeavePage())
            {
                return;
            }

            ShowPage(_history.Pop());
        }

        /// <summary>
        /// Asked before the open page is left; a manager may refuse the change.
        /// </summary>
        protected virtual bool CanLeavePage() => true;

        protected abstract void ShowHeader(TPage page);

        protected static void ShowHeaderItem(GameObject item, bool show)
        {
            // A scene without this header item simply has nothing to show or hide.
            if (item != null)
            {
                item.SetActive(show);
            }
        }

        private void ShowPage(int index)
        {
            // The old page is hidden before the new one shows, so its OnDisable runs before the new
            // page's OnEnable.
            for (int i = 0; i < _pages.Count; i++)
            {
                if (i != index)
                {
                    _pages[i].gameObject.SetActive(false);
                }
            }

            _currentPage = index;
            _pages[index].gameObject.SetActive(true);
            ShowHeader(_pages[index]);
        }
    }
}
