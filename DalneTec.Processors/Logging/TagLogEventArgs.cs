/*
 * Carries the Tag passed with a TagLogged event from LogProcessBase.
 */
using System;
using DalneTec.Tags;

namespace DalneTec.Processors.Logging
{
    public class TagLogEventArgs : EventArgs
    {
        public TagLogEventArgs(Tag tag)
        {
            Tag = tag;
        }

        public Tag Tag { get; set; }
    }
}
