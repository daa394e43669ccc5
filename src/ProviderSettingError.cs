/*
 * Holds one settings validation error: a message plus an optional source position and an optional
 * control to point at, set once in the constructor and exposed read-only. Provider.Validate
 * creates these with only a message, leaving both positions null.
 */
using System.Windows.Forms;
using PELTELOR.ElreVia.Compiler;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    internal class ProviderSettingError : PELTELOR.ElreVia.DataSourcesObject.Provider.IProviderSettingError
    {
        private string _stMessage;
        private ISourcePosition _sourcePosition;
        private Control _positionControl;

        /// <summary>
        /// No argument is checked; null is stored as given and returned unchanged by the matching
        /// property.
        /// </summary>
        internal ProviderSettingError(string stMessage, ISourcePosition sourcePosition, Control positionControl)
        {
            _stMessage = stMessage;
            _sourcePosition = sourcePosition;
            _positionControl = positionControl;
        }

        #region IProviderSettingError Members

        public string Message
        {
            get { return _stMessage; }
        }

        public ISourcePosition SourcePosition
        {
            get { return _sourcePosition; }
        }

        public Control PositionControl
        {
            get { return _positionControl; }
        }

        #endregion
    }
}
