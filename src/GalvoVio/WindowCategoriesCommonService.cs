using System;
using System.Windows;
using GalvoVio.Source;

namespace GalvoVio
{
    /// <summary>
    /// Service panel of WindowCategoriesCommon. WindowCategoriesCommon declares it but never
    /// creates one, so its service row stays collapsed; the panel only follows the connection and
    /// is disabled while parameters are being written.
    /// </summary>
    internal class WindowCategoriesCommonService : Window
    {
        private InterParameters _interParameters;

        internal void OnConnectionsStatusChangedHandler(InterParameters interParameters)
        {
            _interParameters = interParameters;
        }

        internal void OnWritingHandler(InterParameters interParameters, bool isWritingActive)
        {
            _interParameters = interParameters;
            this.IsEnabled = !isWritingActive;
        }
    }
}
