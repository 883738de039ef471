/*
 * Saves and restores a study object's public properties as key/value pairs in an INI file under
 * the user data templates folder, using the Win32 profile string calls. SaveProperties and
 * ReadProperties resolve the file name, then IniReadWriteProperties walks the object's properties
 * by reflection and writes or parses each value according to its type name. Colors, pens and dates
 * are turned into strings on write and rebuilt on read. LoadFileList gives a property grid the
 * names of the templates already saved for the edited object's type.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Xml.Serialization;

namespace Final
{
	public class IniFile
	{
		public string path;

		[System.Runtime.InteropServices.DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
		private static extern int GetPrivateProfileString(
			string Section,
			string Key,
			string Value,
			System.Text.StringBuilder ResultBuffer,
			int BufferSize,
			string SettingsFile);

		[System.Runtime.InteropServices.DllImport("kernel32")]
		private static extern long WritePrivateProfileString(
			string Section,
			string Key, 
			string  Value,
			string SettingsFile);
	
		public IniFile(string INIPath)
		{
			path = INIPath;
		}

	  

		/// <summary>
		/// Values longer than the 255-character buffer come back cut short, and surrounding
		/// whitespace is trimmed.
		/// </summary>
		public string IniReadValue(string Section,string Key)
		{
			FileInfo f = new FileInfo(path);
			String StudyName = f.Name + Section + Key;
			StudyName = StudyName.ToUpper();
			System.Text.StringBuilder temp = new System.Text.StringBuilder(255);
			// The empty default means a missing section or key yields an empty string rather than
			// an error.
			int i = GetPrivateProfileString(Section,Key,"",temp, 
				255,path);
			string res = temp.ToString().Trim();


			return res;
		}

		public void IniWriteValue(string Section,string Key,string Value)
		{
			WritePrivateProfileString(Section,Key,Value,path);
		}

		//////////////////////////////////////////////////////////////////////
		//  CATCH ALL FOR INI READ/WRITE
		// This is supposed ot mimic the behaviour of the ini project files
		//  ignore type and specifically handle glitches
		//
		//  when writing an ini file, if you want to omit certain 
		//      properties from persisting,
		//      decorate that property with the XMLIgnore attribute
		//
		////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Saves the current properties of the study to file
		/// </summary>
		/// <param name="fileName">Without disk location</param>
		public static void SaveProperties(string fileName, object study, string folderName)
		{
			// Joining with a backslash makes the name contain a delimiter, so the class-name
			// prefix below is not added.
			SaveProperties(folderName + @"\" + fileName, study);
		}
		public static void SaveProperties(string fileName, object study)
		{
			// if there isn't a directory delimiter, then append the ClassName
			if (! fileName.Contains(@"\"))
			{
				// For a study of type MyStudy and the name Default this gives MyStudy_Default,
				// which later becomes templates\MyStudy_Default.ini.
				fileName = study.GetType().Name + "_" + fileName;
			}

			IniReadWriteProperties(fileName, study, true);
		}

		/// <summary>
		/// Reads a template into the study object
		/// </summary>
		/// <param name="fileName">Without disk location</param>
		public static void ReadProperties(string fileName, object study, string folderName)
		{
			ReadProperties(folderName + @"\" + fileName, study);
		}
		public static void ReadProperties(string fileName, object study)
		{
			// if there isn't a directory delimiter, then append the ClassName
			if (! fileName.Contains(@"\"))
			{
				fileName = study.GetType().Name + "_" + fileName;
			}

			IniReadWriteProperties(fileName, study, false);
		}



		private static void IniReadWriteProperties(string fileName, object study, bool write)
		{
			// UserDataDir is concatenated directly, so it must end with a directory separator for
			// the path to be valid.
			string filePath = NinjaTrader.Cbi.Core.UserDataDir + string.Format(@"templates\{0}.ini", fileName);

			// if it's read, and the file isn't there, bail out.
			if (!write && !(new FileInfo(filePath).Exists)) return;

			// On a write, the Win32 call creates the file if it is not there.
			IniFile ini = new IniFile(filePath);

			Type type= study.GetType();

			MemberInfo[] members = type.GetMembers();

			foreach(MemberInfo member in members)
			{
				try
				{
					// check only for the properties defined in this type
					if (member is PropertyInfo   )
					{
						PropertyInfo property = (PropertyInfo)member;

						// Properties inherited from base classes are skipped, so only those
						// declared by the concrete study type are saved or read.
						if(type.FullName != property.DeclaringType.FullName) continue;

						
						string propertyType = property.PropertyType.Name;

						// if anything is flagged as not to be serialized into XML, ignore it from the INI
						bool ignore = false;

						// Passing false means attributes declared on overridden base properties
						// are not seen.
						object[] attributes = property.GetCustomAttributes(false);

						// never write/read 'LoadTemplate' or 'SaveAs' 
						if (property.Name == "LoadTemplate" || property.Name == "SaveAs") ignore = true;

						// find XMLIgnoreAttribute directly, not by index (it's not always 0)
						foreach (object attr in attributes)
						{
							if (attr is XmlIgnoreAttribute)
							{
								ignore = true;
								break;
							}
						}

						if(!ignore)
						{
							if (write)
							{
								// Every value is stored under a section named after the type's
								// full name and a key named after the property.
								object val = property.GetValue(study, null);

								if (propertyType == "Color") {
									// Colors are stored as their ARGB integer so they can be
									// rebuilt exactly with Color.FromArgb.
									val = ((Color)val).ToArgb();
								}
								else if (propertyType == "SerializablePen") {
									val = FromPen((NinjaTrader.Gui.Design.SerializablePen)val);
								}
								else if (propertyType == "DateTime")
								{
									// Dates keep only the day, in yyyyMMdd form, so any time of
									// day is lost.
									val = ((DateTime)val).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
								}


								// A null property value makes ToString throw, which the catch
								// below logs before moving to the next property.
								ini.IniWriteValue(type.FullName, property.Name, val.ToString());
							}
							else
							{
								// A missing key reads as an empty string; for Int32, Double and
								// DateTime that makes the conversion throw, so the property keeps
								// its current value.
								string valueString = ini.IniReadValue(type.FullName, property.Name);

								if (propertyType == "Int32")
								{
									property.SetValue(study, Convert.ToInt32(valueString), null);
								}
								else if (propertyType == "Double")
								{
									property.SetValue(study, Convert.ToDouble(valueString), null);
								}
								else if (propertyType == "Boolean")
								{
									// Empty strings are skipped for Boolean, so a missing key
									// leaves the current value without logging an error.
									if (! string.IsNullOrEmpty(valueString))
										property.SetValue(study, Convert.ToBoolean(valueString), null);
								}
								else if (propertyType == "String")
								{
									// Unlike the other types, a missing string key overwrites the
									// property with an empty string.
									property.SetValue(study, valueString, null);
								}
								else if (propertyType == "DateTime")
								{
									DateTime d = DateTime.ParseExact(valueString, "yyyyMMdd", CultureInfo.InvariantCulture);
									property.SetValue(study, d, null);
								}
								else if (propertyType == "Color") {
										Color val = Color.FromArgb(Convert.ToInt32(valueString)  );
										property.SetValue(study, val, null);
									}
									
								else if (propertyType == "SerializablePen") {
										NinjaTrader.Gui.Design.SerializablePen val = (NinjaTrader.Gui.Design.SerializablePen)property.GetValue(study, null);
										// The existing pen object is changed in place and then
										// assigned back, so its other settings are kept.
										ToPen(valueString, val);
										property.SetValue(study, val, null);
									}
									
								else if (property.PropertyType.IsEnum)
								{
										// Enum values are matched by their written name,
										// case-sensitively.
										property.SetValue(study, Enum.Parse(property.PropertyType, valueString), null);
								}
							}
						}
					}
				}
				catch
				{
					// The catch is per property, so one bad value does not stop the rest from
					// being processed.
					NinjaTrader.Indicator.Indicator.msglog("INI", "Error read INI Value"); 

				}
			}
		}

		public static string FromPen (NinjaTrader.Gui.Design.SerializablePen pen)
		{
			// Produces comma-separated color, dash style and width, e.g. "Red, Dash, 2", which
			// ToPen splits apart again.
			string result = pen.Color + ", "  + pen.DashStyle +  ", " + pen.Width.ToString();

			return result;
		}

		public static void ToPen(string serializablePen, NinjaTrader.Gui.Design.SerializablePen pen)
		{
			try
			{
					 // Split leaves a leading space on the second and third parts; both Enum.Parse
					 // and Convert.ToInt32 accept it.
					 string[] ar = serializablePen.Split(',');

			   // Each part is applied only if present, so a shorter string changes only the
			   // leading settings.
			   if (ar.Length > 0) {
				   pen.Color = ar[0];
			   }
			   if (ar.Length > 1) {
				   System.Drawing.Drawing2D.DashStyle ds = (System.Drawing.Drawing2D.DashStyle)Enum.Parse(typeof(System.Drawing.Drawing2D.DashStyle), ar[1]);
				   pen.DashStyle = ds;
			   }
			   if (ar.Length > 2) {
				   pen.Width = Convert.ToInt32(ar[2]);
			   }
			}
			catch (Exception ex)
			{
				   NinjaTrader.Indicator.Indicator.msglog("INI", "Error read INI Value {0}", ex.Message);
				   // Rethrowing hands the error to IniReadWriteProperties' catch, so the property
				   // is not reassigned and the error is logged a second time.
				   throw;
			}
		}

		
		// LoadFileList supports enumeration of INI files saved by the user
		//--------------------------------------------------------------------------------  

		public class LoadFileList : StringConverter
        {                 
            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                // Not exclusive, so the user can type a new template name as well as pick an
                // existing one.
                return false;
            }

            public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {   
				string path = NinjaTrader.Cbi.Core.UserDataDir + "templates\\";

				// Lists only the files for the edited object's type, e.g. MyStudy_*.ini.
				string fileName = context.Instance.GetType().Name + "_*.ini";
				DirectoryInfo dir = new DirectoryInfo(path);
                FileInfo[] files = dir.GetFiles(fileName);
                
                string[] fileList = new string[files.Length];
                int i=0;
                foreach (FileInfo file in files) 
                {
                    // MyStudy_Default.ini is shown as Default, the same name SaveProperties and
                    // ReadProperties expect.
                    fileList[i] = file.Name.Replace(context.Instance.GetType().Name + "_", "").Replace(".ini","");
                    i++;
                }
                return new StandardValuesCollection(fileList);
                
            }
        }
	
	}
		//  end of IniFile Class  ~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~
}
