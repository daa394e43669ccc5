/*
 * A message that carries only text and severity. It passes -1, an empty GUID and three zeros to
 * the base class along with the text and the severity as an int.
 */
using System;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.DataSourcesProviderApplicationV3
{
    /// <summary>
    /// Utility class for representing a message
    /// </summary>
    internal class Message : MessageStorageMessage, IMessage
    {
        internal Message(String msg, Severity severity)
            : base(-1, System.Guid.Empty, msg, (int)severity, 0, 0, 0)
        {
        }

        #region IMessage Members
        /// <summary>
        /// The severity is stored in the base as an int and is cast back here.
        /// </summary>
        public Severity Severity
        {
            get
            {
                return (Severity)this.SeverityInt;
            }
        }
        /// <summary>
        /// Explicit interface implementations that forward to the base members of the same name.
        /// They are visible only through an IMessage reference.
        /// </summary>
        int IMessage.ProjectHandle
        {
            get
            {
                return this.ProjectHandle;
            }
        }
        Guid IMessage.ObjectGuid
        {
            get
            {
                return this.ObjectGuid;
            }
        }
        long IMessage.Position
        {
            get
            {
                return this.Position;
            }
        }
        short IMessage.PositionOffset
        {
            get
            {
                return this.PositionOffset;
            }
        }
        short IMessage.Length
        {
            get
            {
                return this.Length;
            }
        }
        string IMessage.Text
        {
            get
            {
                return this.Text;
            }
        }

        #endregion
    }
}
