/*
 * A log4net pattern converter that writes only the file name of the logging call's source
 * location, so src/Cloud.cs is logged as Cloud.cs.
 */
using System;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using log4net.Layout.Pattern;
using log4net.Core;

namespace RoboCritters
{
    public class FileNamePatternConverter : PatternLayoutConverter
    {
        protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
        {
            var fileName = Path.GetFileName(loggingEvent.LocationInformation.FileName);
            writer.Write(fileName);
        }
    }
}
