/*
 * Encrypts the text of a named entry control with a key from the parameters and writes the result
 * back as that control's display text, in the form "Encrypted <base64>". When Encrypt reports
 * there is nothing to do, the entry is left untouched. The procedure returns true in every case.
 */
using System;
using System.Text;
using MiriTro.Attributes;
using MiriTro.Enumerations;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.UI.Objects;
using MiriTro.Utilities;
using Xamarin.Forms;

namespace MiriTro.Procedures
{
    [Procedure("EncryptField")]
    public class EncryptFieldProcedure : Procedure
    {
        /// <inheritdoc />
        public override bool Execute(IMiriTroEntity sender, EventContext context, Object_Event_Procedures objectProcedure,
            ProcedureParameters parameters, System.Threading.CancellationToken cancellationToken = default)
        {
            // Parameter 0 names the control and parameter 1 is the key.
            var targetObjectName = parameters.GetParam<string>(0);
            var key = parameters.GetParam<string>(1);
            var control = sender.FindObject(targetObjectName);

            // Only MiriTroEntry controls are changed. A missing object or any other control type
            // is skipped without error.
            if (control is MiriTroEntry vce)
            {
                var encryptedVal = "";

                if (Encrypt(key, vce.Text, ref encryptedVal))
                {
                    vce.SetUIProperty(ObjectPropertyTypes.DisplayText, encryptedVal);
                }
            }

            return true;
        }

        private bool Encrypt(string key, string unencryptedString, ref string encryptedString)
        {
            //Only encrypt when the key and string exist, and not already encrypted
            if (string.IsNullOrWhiteSpace(key)) return false;
            // An empty entry has nothing to encrypt, so the method returns false and the text is
            // left as it is.
            if (string.IsNullOrWhiteSpace(unencryptedString)) return false;
            // The wrapper marker makes the step repeatable: running it on "Encrypted <abc=>"
            // returns false and leaves the text unchanged instead of encrypting it twice.
            if (unencryptedString.StartsWith("Encrypted <") && unencryptedString.EndsWith(">")) return false;

            //Key needs to be 8 bytes for the cryptographic algorithms to work.
            while (key.Length < 8)
            {
                // Short keys are padded, so "abc" becomes "abcXXXXX". Longer keys are cut to their
                // first eight characters below.
                key = key + "X";
            }

            try
            {
                var intVector = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
                var keyBytes = Encoding.UTF8.GetBytes(key.Substring(0, 8));

                var originalBytes = Encoding.UTF8.GetBytes(unencryptedString);

                // The cipher comes from the platform implementation registered with
                // DependencyService.
                var encryptedBytes = DependencyService.Get<IDESCryptoService>().Encrypt(originalBytes, keyBytes, intVector);

                encryptedString = "Encrypted <" + Convert.ToBase64String(encryptedBytes, 0, encryptedBytes.Length) + ">";

                return true;
            }
            catch (Exception)
            {
                // Any failure from the service is replaced by this generic message, and the inner
                // exception is not kept.
                throw new Exception("Failed to encrypt field");
            }
        }
    }
}
