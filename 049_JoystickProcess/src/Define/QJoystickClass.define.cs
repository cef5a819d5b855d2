/*
 * Defines the XML shape of a joystick button-to-function table and a built-in default table.
 * CQJoyStickFunctionDatas holds ID and Function pairs for serialization, while the define class
 * lazily builds one shared list of sixteen defaults and builds per-user settings file paths.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JoystickProcess.Define
{
	/// <summary>
	/// Serializes as a JoystickFunction root with a Functions element holding one Data element per
	/// entry, each with ID and Function attributes.
	/// </summary>
	[XmlRoot("JoystickFunction")]
  public class CQJoyStickFunctionDatas
  { 
    /// <summary>
    /// The list starts empty rather than null, so entries can be added to a new instance directly.
    /// </summary>
    public CQJoyStickFunctionDatas() { List = new List<JoyStickFunctionData>(); }
    [XmlArray("Functions"), XmlArrayItem("Data")]
    public List<JoyStickFunctionData> List { get; set; }
  }

  public class JoyStickFunctionData
  {
    /// <summary>
    /// XmlSerializer needs this parameterless constructor to rebuild entries when reading.
    /// </summary>
    public JoyStickFunctionData() { }
    public JoyStickFunctionData(int id, string function)
    {
      ID = id;
      Function = function;
    }
    [XmlAttribute("ID")]
    public int ID { get; set; }
    [XmlAttribute("Function")]
    public string Function { get; set; }
  }

 
  //ジョイスティックボタンファンクションデータ定義(キー忍者)
  public class CQJoyStickFunctionDatas_Define
  {
    public const string SettingFolder = "JoystickSetting/";

    private static CQJoyStickFunctionDatas_Define m_Instance;

    /// <summary>
    /// Builds the single instance on first access; every caller then gets and can change the same
    /// list object.
    /// </summary>
    public static List<JoyStickFunctionData> DefineFunctions
    {
      get
      {
        if (m_Instance == null)
        { m_Instance = new CQJoyStickFunctionDatas_Define(); }
        return m_Instance.List;
      }
    }
    private CQJoyStickFunctionDatas_Define()
    {
      List = new List<JoyStickFunctionData>();
      // IDs run 0 to 15; the first ten entries map to the digits 1 through 9 followed by 0.
      List.Add(new JoyStickFunctionData(0, "1"));
      List.Add(new JoyStickFunctionData(1, "2"));
      List.Add(new JoyStickFunctionData(2, "3"));
      List.Add(new JoyStickFunctionData(3, "4"));
      List.Add(new JoyStickFunctionData(4, "5"));
      List.Add(new JoyStickFunctionData(5, "6"));
      List.Add(new JoyStickFunctionData(6, "7"));
      List.Add(new JoyStickFunctionData(7, "8"));
      List.Add(new JoyStickFunctionData(8, "9"));
      List.Add(new JoyStickFunctionData(9, "0"));
      List.Add(new JoyStickFunctionData(10, "Enter"));
      List.Add(new JoyStickFunctionData(11, "Clear"));
      List.Add(new JoyStickFunctionData(12, "INC"));
      List.Add(new JoyStickFunctionData(13, "DEC"));
      List.Add(new JoyStickFunctionData(14, "Return"));
      List.Add(new JoyStickFunctionData(15, "NextFunction"));
    }

    public List<JoyStickFunctionData> List { get; set; }
    /// <summary>
    /// ファイル名の取得
    /// </summary>
    /// <param name="username">ログイン名</param>
    /// <returns>パス</returns>
    public static string BuildJoysticksetfilename(string username)
    {
        string filename = "joystickset.txt";
        string resu = "";
        // A null or empty name gives JoystickSetting/joystickset.txt, while a name such as user1
        // gives JoystickSetting/user1_joystickset.txt.
        if (string.IsNullOrEmpty(username))
        {
            resu = string.Format("{0}{1}", SettingFolder, filename);
        }
        else
        {
            resu = string.Format("{0}{1}_{2}", SettingFolder, username, filename);
        }
        return resu;
    }
  }
}
