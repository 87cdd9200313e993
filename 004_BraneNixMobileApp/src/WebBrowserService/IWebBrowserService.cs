/*
 * Declares a contract for opening a given Uri in a web browser.
 */
using System;

namespace WebBrowserService
{
    public interface IWebBrowserService
    {
        void Open(Uri url);
    }
}
