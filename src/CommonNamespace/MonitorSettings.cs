/*
 * Holds a visibility flag plus width, height and X/Y position, defaulting to hidden, 500 by 250 at
 * 0,0. Load and Save hand the object type and file name to Serializer and return its result.
 */
using System.Xml.Serialization;


namespace CommonNamespace
{
    public class MonitorSettings
	{
	    public bool Visible;
	    public double Width;
        public double Height;
        public double XPos;
        public double YPos;

		public MonitorSettings()
		{
		    Visible = false;
            Width = 500;
            Height = 250;
            XPos = 0;
            YPos = 0;

		}

		public static MonitorSettings Load(string filename)
		{
			return (MonitorSettings)Serializer.Load(typeof(MonitorSettings), filename);
		}

		public bool Save(string filename)
		{
			return Serializer.Save(this, filename); 
		}
	}
}
