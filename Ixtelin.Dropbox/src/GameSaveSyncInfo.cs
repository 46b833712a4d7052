/*
 * Holds the sync state of one game's saves for a user (names, two optional timestamps and a size)
 * and converts it to and from a small XML element. ToString builds the element and the string
 * constructor parses it back, so the two form a round trip. HttpSendProgressEventArgs carries
 * transfer progress counts to event handlers.
 */
using System;
using System.Xml.Linq;


namespace Ixtelin.Dropbox
{
    public class GameSaveSyncInfo
    {
        public string UID { get; set; }
        public string GameName { get; set; }
        public DateTime? SyncedDateTime { get; set; }
        public DateTime? SyncedSavesDateTime { get; set; }
        public long GameSavesSize { get; set; }

        /// <summary>
        /// Leaves strings and dates null and the size at 0.
        /// </summary>
        public GameSaveSyncInfo() { }

        public GameSaveSyncInfo(string uid, string gameName, DateTime? syncedDateTime, DateTime? syncedSavesDateTime, long size)
        {
            UID = uid;
            GameName = gameName;
            SyncedDateTime = syncedDateTime;
            SyncedSavesDateTime = syncedSavesDateTime;
            GameSavesSize = size;
        }

        public GameSaveSyncInfo(string xmlElement)
        {
            // Throws if the string is not well-formed XML.
            XElement xe = XElement.Parse(xmlElement);
            this.UID = (string)xe.Element("UID");
            this.GameName = (string)xe.Element("GameName");
            // ToString writes a null date as an empty element whose string value is "", so this
            // check maps it back to null instead of letting the DateTime conversion fail.
            this.SyncedDateTime = string.IsNullOrEmpty((string)xe.Element("SyncedDateTime")) ? null : (DateTime?)xe.Element("SyncedDateTime");
            this.SyncedSavesDateTime = string.IsNullOrEmpty((string)xe.Element("SyncedSavesDateTime")) ? null : (DateTime?)xe.Element("SyncedSavesDateTime");
            // Unlike the string fields, a missing GameSavesSize element makes this cast throw,
            // because the explicit XElement-to-long conversion does not accept null.
            this.GameSavesSize = (long)xe.Element("GameSavesSize");
        }


        public override string ToString()
        {
            // Each property becomes a child element. Null values produce empty elements, and dates
            // are written in the XML round-trip format the parser reads back.
            XElement xe = new XElement("GameSaveSyncInfo",
                new XElement("UID", UID),
                new XElement("GameName", GameName),
                new XElement("SyncedDateTime", SyncedDateTime),
                new XElement("SyncedSavesDateTime", SyncedSavesDateTime),
                new XElement("GameSavesSize", GameSavesSize)
                );
            return xe.ToString();
        }
    }

    public class HttpSendProgressEventArgs : EventArgs
    {
        public long BytesTransferred { get; set; }

        public int ProgressPercentage { get; set; }

        public long TotalBytes { get; set; }

        public string OnlyKey { get; set; }

        public HttpSendProgressEventArgs()
        {
        }

        public HttpSendProgressEventArgs(long bytesTransferred, int progressPercentage, long totalBytes, string onlykey)
        {
            this.BytesTransferred = bytesTransferred;
            this.ProgressPercentage = progressPercentage;
            this.TotalBytes = totalBytes;
            this.OnlyKey = onlykey;
        }

    }
}
