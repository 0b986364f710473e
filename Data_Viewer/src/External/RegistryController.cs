/*
 * Reads and writes per-user file associations and shell context-menu entries under
 * HKCU\Software\Classes. GetProgKey resolves an extension to its writable prog key: it first tries
 * the ProgID from the merged ClassesRoot view, then the default value of the per-user extension
 * key. CreateProgKey creates whatever is missing. The association and menu methods build on these
 * two, writing DefaultIcon, Shell\Open\Command and shell\ID\command values, while the dissociate
 * and remove methods delete those subtrees. The directory variants open the key named by Extension
 * directly instead of resolving a ProgID.
 */
using CommonWPF;
using Microsoft.Win32;

namespace Data_Viewer.External
{
  public static class RegistryController
  {
    public static void AssociateExtension(string ProgID, string Extension, string Application, string Description, string Icon, bool DeleteUserChoice)
    {
      // Adding the missing dot makes "txt" and ".txt" resolve to the same key. An empty Extension
      // throws here because index 0 does not exist.
      if (Extension[0] != '.')
        Extension = Extension.Insert(0, ".");

      // An existing prog key is reused, and a new one is created under ProgID only when none
      // resolves. Either way the key is writable and is disposed at the end of the block.
      using (RegistryKey ProgKey = GetProgKey(Extension) ?? CreateProgKey(ProgID, Extension))
      {
        if (string.IsNullOrEmpty(Description) == false)
          ProgKey.SetValue(string.Empty, Description);

        if (string.IsNullOrEmpty(Icon) == false)
          ProgKey.CreateSubKey("DefaultIcon").SetValue(string.Empty, NativeMethods.GetShortPath(Icon));

        if (string.IsNullOrEmpty(Application) == false)
          ProgKey.CreateSubKey(@"Shell\Open\Command").SetValue(string.Empty, string.Format("\"{0}\" \"{1}\"", Application, @"%1"));
      }

      if (DeleteUserChoice == true)
      {
        // The extension key is opened writable so that its UserChoice subkey can be deleted.
        // Passing false to DeleteSubKey ignores a UserChoice that does not exist.
        RegistryKey UserChoice = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts").OpenSubKey(Extension, true);

        if (UserChoice != null) UserChoice.DeleteSubKey("UserChoice", false);
      }
    }

    public static void DissociateExtension(string Extension)
    {
      if (Extension[0] != '.')
        Extension = Extension.Insert(0, ".");

      // Only Shell\Open is removed; the description, the icon and any other verbs under the prog
      // key stay in place.
      using (RegistryKey ProgKey = GetProgKey(Extension))
      {
        if (ProgKey != null)
        {
          using (RegistryKey Shell = ProgKey.OpenSubKey("Shell", true))
          {
            if (Shell != null)
            {
              // Open is opened only to test whether it exists, because DeleteSubKeyTree is called
              // on the parent key.
              using (RegistryKey Open = Shell.OpenSubKey("Open", true))
              {
                if (Open != null)
                  Shell.DeleteSubKeyTree("Open");
              }
            }
          }
        }
      }

      // The stored UserChoice is cleared whether or not a prog key was found.
      RegistryKey UserChoice = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts").OpenSubKey(Extension, true);

      if (UserChoice != null) UserChoice.DeleteSubKey("UserChoice", false);
    }

    public static string GetExtensionAppAssociation(string Extension)
    {
      if (Extension[0] != '.')
        Extension = Extension.Insert(0, ".");

      using (RegistryKey ProgKey = GetProgKey(Extension))
      {
        if (ProgKey == null) return null;

        using (RegistryKey Command = ProgKey.OpenSubKey(@"Shell\Open\Command", false))
        {
          if (Command == null) return null;

          object cmdValue = Command.GetValue(string.Empty, null);

          if (cmdValue == null) return null;

          // Example: the value "C:\App\v.exe" "%1" splits on quotes into "", C:\App\v.exe, " ", %1
          // and "". Because the first piece is empty, the second piece is taken as the executable.
          string[] cmd = cmdValue.ToString().Split('"');
          if (cmd.Length == 0) return null;

          string exe = (cmd[0].Length == 0) ? (cmd.Length > 1 ? cmd[1] : null) : cmd[0];

          return exe?.Trim();
        }
      }
    }

    public static string GetUserChoice(string Extension)
    {
      // Registry.GetValue returns null when the UserChoice key is missing. Extension is used as
      // given here, with no dot added.
      var progID = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\" + Extension + @"\UserChoice", "ProgID", null);

      if (progID == null) return null;
      else return progID.ToString();
    }

    public static void AddContextMenuEntry(string ProgID, string ID, string Name, string Extension, string Command, string IconCommand)
    {
      // Extension is used as given here, with no leading dot added.
      using (RegistryKey ProgKey = GetProgKey(Extension) ?? CreateProgKey(ProgID, Extension))
      {
        using (RegistryKey Shell = ProgKey.OpenSubKey("shell", true) ?? ProgKey.CreateSubKey("shell"))
        {
          Shell.SetValue(string.Empty, string.Empty);

          // The entry is opened or created in both blocks, so repeated calls overwrite its Icon,
          // name and command instead of duplicating them.
          using (RegistryKey ShellEntry = Shell.OpenSubKey(ID, true) ?? Shell.CreateSubKey(ID))
          {
            ShellEntry.SetValue("Icon", IconCommand);
          }

          using (RegistryKey ShellEntry = Shell.OpenSubKey(ID, true) ?? Shell.CreateSubKey(ID))
          {
            if (string.IsNullOrEmpty(Name) == false)
              ShellEntry.SetValue(string.Empty, Name);

            using (RegistryKey CommandEntry = ShellEntry.OpenSubKey("command", true) ?? ShellEntry.CreateSubKey("command"))
            {
              CommandEntry.SetValue(string.Empty, Command);
            }
          }
        }
      }
    }

    public static void AddDirectoryContextMenuEntry(string ProgID, string ID, string Name, string Extension, string Command, string IconCommand)
    {
      // The key named by Extension is opened directly under HKCU\Software\Classes, and no ProgID
      // is resolved, before falling back to CreateProgKey.
      using (RegistryKey ProgKey = Registry.CurrentUser.OpenSubKey(@"Software").OpenSubKey("Classes", true).OpenSubKey(Extension, true) ?? CreateProgKey(ProgID, Extension))
      {
        using (RegistryKey Shell = ProgKey.OpenSubKey("shell", true) ?? ProgKey.CreateSubKey("shell"))
        {
          Shell.SetValue(string.Empty, "Icon");

          using (RegistryKey ShellEntry = Shell.OpenSubKey(ID, true) ?? Shell.CreateSubKey(ID))
          {
            ShellEntry.SetValue("Icon", IconCommand);
          }

          using (RegistryKey ShellEntry = Shell.OpenSubKey(ID, true) ?? Shell.CreateSubKey(ID))
          {
            if (string.IsNullOrEmpty(Name) == false)
              ShellEntry.SetValue(string.Empty, Name);

            using (RegistryKey CommandEntry = ShellEntry.OpenSubKey("command", true) ?? ShellEntry.CreateSubKey("command"))
            {
              CommandEntry.SetValue(string.Empty, Command);
            }
          }
        }
      }
    }

    public static void RemoveContextMenuEntry(string ID, string Extension)
    {
      using (RegistryKey ProgKey = GetProgKey(Extension))
      {
        if (ProgKey == null) return;

        using (RegistryKey Shell = ProgKey.OpenSubKey("shell", true))
        {
          if (Shell == null) return;

          // DeleteSubKeyTree throws when no subkey named ID exists.
          Shell.DeleteSubKeyTree(ID);
        }
      }
    }

    public static void RemoveDirectoryContextMenuEntry(string ID, string Extension)
    {
      using (RegistryKey ProgKey = Registry.CurrentUser.OpenSubKey(@"Software").OpenSubKey("Classes", true).OpenSubKey(Extension, true))
      {
        if (ProgKey == null) return;

        using (RegistryKey Shell = ProgKey.OpenSubKey("shell", true))
        {
          if (Shell == null) return;

          Shell.DeleteSubKeyTree(ID);
        }
      }
    }

    public static object GetContextMenuEntry(string ID, string Extension)
    {
      using (RegistryKey ProgKey = GetProgKey(Extension))
      {
        if (ProgKey == null) return null;

        using (RegistryKey Shell = ProgKey.OpenSubKey("shell"))
        {
          if (Shell == null) return null;

          using (RegistryKey ShellEntry = Shell.OpenSubKey(ID))
          {
            if (ShellEntry == null) return null;

            using (RegistryKey CommandEntry = ShellEntry.OpenSubKey("command"))
            {
              if (CommandEntry == null) return null;

              // Returns the stored command string, or null if any key along the path is missing.
              return CommandEntry.GetValue(string.Empty);
            }
          }
        }
      }
    }

    public static object GetDirectoryContextMenuEntry(string ID, string Extension)
    {
      using (RegistryKey ProgKey = Registry.CurrentUser.OpenSubKey(@"Software").OpenSubKey("Classes", true).OpenSubKey(Extension, true))
      {
        if (ProgKey == null) return null;

        using (RegistryKey Shell = ProgKey.OpenSubKey("shell"))
        {
          if (Shell == null) return null;

          using (RegistryKey ShellEntry = Shell.OpenSubKey(ID))
          {
            if (ShellEntry == null) return null;

            using (RegistryKey CommandEntry = ShellEntry.OpenSubKey("command"))
            {
              if (CommandEntry == null) return null;

              return CommandEntry.GetValue(string.Empty);
            }
          }
        }
      }
    }

    public static string GetHKRProgID(string Extension)
    {
      // ClassesRoot merges the per-machine and per-user classes, so this also finds ProgIDs that
      // are registered only for the machine.
      using (RegistryKey ExtKey = Registry.ClassesRoot.OpenSubKey(Extension))
      {
        if (ExtKey == null) return null;
        object progValue = ExtKey.GetValue(string.Empty, null);

        if (progValue == null) return null;
        return progValue.ToString();
      }
    }

    public static RegistryKey GetProgKey(string Extension)
    {
      using (RegistryKey ClassesKey = Registry.CurrentUser.OpenSubKey(@"Software").OpenSubKey("Classes", true))
      {
        // Example: if .txt maps to "txtfile", this returns HKCU\Software\Classes\txtfile opened
        // writable. It returns null when that key exists only per machine. The caller owns and
        // must dispose the returned key.
        string progId = GetHKRProgID(Extension);

        if (progId == null)
        {
          using (RegistryKey ExtKey = ClassesKey.OpenSubKey(Extension))
          {
            if (ExtKey == null) return null;
            object extId = ExtKey.GetValue(string.Empty);

            if (extId == null) return null;
            progId = extId.ToString();
          }
        }

        RegistryKey hkrProgKey = ClassesKey.OpenSubKey(progId, true);
        if (hkrProgKey == null) return null;

        return hkrProgKey;
      }
    }

    public static RegistryKey CreateProgKey(string ProgID, string Extension)
    {
      using (RegistryKey ClassesKey = Registry.CurrentUser.OpenSubKey(@"Software").OpenSubKey("Classes", true))
      {
        string progId;

        using (RegistryKey ExtKey = ClassesKey.OpenSubKey(Extension, true) ?? ClassesKey.CreateSubKey(Extension))
        {
          // The ProgID argument is used only when neither ClassesRoot nor the per-user extension
          // key already has a default value. Otherwise the existing ID is used, and a per-user key
          // with that name is created.
          progId = GetHKRProgID(Extension);

          if (progId == null)
          {
            object extId = ExtKey.GetValue(string.Empty, null);

            // The assignment inside the call both stores ProgID as the extension's default value
            // and selects it for the key opened below.
            if (extId == null)
              ExtKey.SetValue(string.Empty, progId = ProgID);

            else
              progId = extId.ToString();
          }
        }

        return ClassesKey.OpenSubKey(progId, true) ?? ClassesKey.CreateSubKey(progId);
      }
    }
  }
}
