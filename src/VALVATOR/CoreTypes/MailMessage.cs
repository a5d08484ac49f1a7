/*
 * Mail record whose encryption wavelength and amplitude are generated in the constructor from a
 * Random seed built from the message id and the sender's hash. The shared Random state is saved
 * and restored around this, so other Random users see no change. WithEncrypted builds a copy
 * through the same constructor, so the pair is recomputed from the same inputs.
 */
using System;
using EditorAttributes;
using UnityEngine;
using Random = UnityEngine.Random;

namespace VALVATOR.CoreTypes {
    [Serializable]
    public struct MailMessage {
        public const int MinSliderValue = 0;
        public const int MaxSliderValue = 10;
        
        public int messageId;
        public bool encrypted;
        public string sender;
        public string subject;
        public string body;
        [ReadOnly]
        public int encryptionWavelength;
        [ReadOnly]
        public int encryptionAmplitude;
        
        public int MessageId => messageId;
        public bool Encrypted => encrypted;
        public string Sender => sender;
        public string Subject => subject;
        public string Body => body;
        public int EncryptionWavelength => encryptionWavelength;
        public int EncryptionAmplitude => encryptionAmplitude;

        public MailMessage(int newId, bool newEncrypted, string newSender, string newSubject, string newBody) {
            messageId = newId;
            encrypted = newEncrypted;
            // Null texts become empty, so a null sender takes the messageId-only seed below.
            sender = newSender ?? string.Empty;
            subject = newSubject ?? string.Empty;
            body = newBody ?? string.Empty;
            
            // Setting the seed here, so it's always the same value; the shared generator's state is put back after
            Random.State previousState = Random.state;
            if (string.IsNullOrEmpty(sender)) {
                Random.InitState(messageId);
            }
            else {
                // For id 5, the seed is 5 plus the sender's hash; an int overflow here wraps
                // unless checked arithmetic is enabled.
                Random.InitState(messageId + sender.GetHashCode());
            }

            // The int overload of Random.Range excludes its max, so each value falls between 0 and
            // 9 and never equals MaxSliderValue.
            encryptionWavelength = Random.Range(MinSliderValue, MaxSliderValue);
            encryptionAmplitude = Random.Range(MinSliderValue, MaxSliderValue);
            Random.state = previousState;
        }

        /// <summary>
        /// Only the flag changes; the other fields pass through the constructor, so nulls have
        /// already been replaced by empty strings.
        /// </summary>
        public MailMessage WithEncrypted(bool newEncrypted) => new(messageId, newEncrypted, sender, subject, body);
    }
}
