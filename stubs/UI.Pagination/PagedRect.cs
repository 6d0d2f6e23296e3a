// Stand-in for UI.Pagination (PagedRect paging plug-in): pages are kept as children of the PagedRect, in
// order; the current page (1-based) is the one active page.
using System.Collections.Generic;
using UnityEngine;

namespace UI.Pagination
{
    public class Page : MonoBehaviour
    {
    }

    public class PagedRect : MonoBehaviour
    {
        readonly List<Page> pages = new List<Page>();

        /// <summary>The page shown, counted from 1; 0 when there is none.</summary>
        public int CurrentPage { get; private set; }

        public void AddPage(Page page)
        {
            page.transform.SetParent(transform, false);
            pages.Add(page);
            if (CurrentPage == 0) CurrentPage = 1;
            ShowCurrent();
        }

        public void RemoveAllPages(bool destroyPageObjects)
        {
            foreach (var page in pages)
            {
                if (page == null) continue;
                page.gameObject.SetActive(false);
                if (destroyPageObjects) Destroy(page.gameObject);
            }
            pages.Clear();
            CurrentPage = 0;
        }

        public void ShowLastPage()
        {
            pages.RemoveAll(p => p == null);
            CurrentPage = pages.Count;
            ShowCurrent();
        }

        /// <summary>
        /// Pages switch at once, with none of the plug-in's transition animations.
        /// </summary>
        void ShowCurrent()
        {
            for (int i = 0; i < pages.Count; i++)
                if (pages[i] != null) pages[i].gameObject.SetActive(i == CurrentPage - 1);
        }
    }
}
