/*
 * Holds the database connection settings, with string defaults, and reads or writes them through
 * Serializer.Load and Serializer.Save.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CommonNamespace;

namespace GalvoVio {
  public class WindowGroupWrite_DBSettings {
    public String IpAddress = "0.0.0.0";
    public String IpPort = "0";
    public String UserName = "";
    public String Password = "";
    public bool UseDb;

    public WindowGroupWrite_DBSettings() {
    }

    public static WindowGroupWrite_DBSettings Load(string filename) {
      return (WindowGroupWrite_DBSettings)Serializer.Load(typeof(WindowGroupWrite_DBSettings), filename);
    }

    public bool Save(string filename) {
      return Serializer.Save(this, filename);
    }
  }
}
