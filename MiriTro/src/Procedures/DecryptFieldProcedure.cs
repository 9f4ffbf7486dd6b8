/*
 * Replaces the text of a named entry field with its decrypted form when that text is wrapped as
 * "Encrypted <...>", using the key in parameter 2. Decrypt strips the wrapper, fits the key to
 * eight characters, and decodes the Base64 payload through the platform crypto service.
 */
using MiriTro.Attributes;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.UI.Objects;
using MiriTro.Utilities;
using Xamarin.Forms;
using System;
using System.Text;
using System.Threading;

namespace MiriTro.Procedures
{
  [Procedure("DecryptField")]
  public class DecryptFieldProcedure : Procedure
  {
    public override bool Execute(Interfaces.IMiriTroEntity sender, EventContext context, Object_Event_Procedures objectProcedure, ProcedureParameters parameters, CancellationToken cancellationToken = default)
    {
      // Get the parameters
      string objectName = parameters.GetParam<string>(1, true);
      string key = parameters.GetParam<string>(2, true);

      // Get the object
      var ui = Helpers.FindObject(sender, objectName);
      // Objects that are not entry fields, and entries whose text is not in the expected form, are
      // left unchanged, and the procedure still succeeds.
      if (ui is MiriTroEntry)
      {
        MiriTroEntry entry = ui as MiriTroEntry;
        string value = "";
        if (Decrypt(key, entry.Text, ref value))
        {
          // Set the value
          bool isMarkAsDirty = entry.SaveStatus?.IsMarkToSave() == true;
          entry.Text = value;
          if (!isMarkAsDirty)
            entry.SaveStatus?.ClearMarkToSave();
        }
      }

      // Return
      return true;
    }

    private bool Decrypt(string key, string encryptedString, ref string decryptedString)
    {
      // Validate
      if (string.IsNullOrWhiteSpace(key))
        return false;
      if (string.IsNullOrWhiteSpace(encryptedString))
        return false;
      // The wrapper alone is 12 characters, so anything shorter than 13 has no payload.
      if (encryptedString.Length < 13)
        return false;
      if (!encryptedString.StartsWith("Encrypted <") || !encryptedString.EndsWith(">"))
        return false;

      // Remove prefix and suffix
      encryptedString = encryptedString.Remove(0, "Encrypted <".Length).TrimEnd('>');

      // Pad the key
      while (key.Length < 8)
        key += "X";

      // Try to decrypt
      try
      {
        var cryptoService = DependencyService.Get<IDESCryptoService>();
        byte[] salt = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
        // A key such as "abc" becomes "abcXXXXX", and a key longer than eight characters is cut to
        // its first eight.
        byte[] password = Encoding.UTF8.GetBytes(key.Substring(0, 8));
        // Any failure in this block, including a payload that is not valid Base64, falls through
        // to the "Invalid Key" exception instead of returning false.
        byte[] encrypted = System.Convert.FromBase64String(encryptedString);
        byte[] decrypted = cryptoService.Decrypt(encrypted, password, salt);

        // Convert to string
        decryptedString = Encoding.UTF8.GetString(decrypted, 0, decrypted.Length);
        return true;
      }
      catch
      {
      }

      // Failed
      throw new Exception("Invalid Key");
    }
  }
}
