using System.Collections.Generic;

namespace JALNERO.UI.Interfaces
{
    public interface IHasPages
    {
        /// <summary>
        /// 
        /// The number of the page, starting at index 0
        /// 
        /// </summary>
        /// <param name="requestedPage"></param>
        void goToPage(int requestedPage);

        /// <summary>
        /// Indices run from 0 to getPageCount() minus 1; for example, 3 pages use 0, 1 and 2.
        /// </summary>
        int getPageCount();

        List<int> getVisiblePages();

        /// <summary>
        /// 
        /// Gets the index of the current page.
        /// 
        /// </summary>
        /// <returns></returns>
        int getCurrentPageIndex();
    }
}
