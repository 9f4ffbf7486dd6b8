/*
 * Plays the sound named by parameter 0 through the platform sound service, subject to the
 * audio-notification setting.
 */
using MiriTro.Attributes;
using MiriTro.Managers;
using MiriTro.Interfaces;
using MiriTro.ServerModels;
using MiriTro.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MiriTro.Procedures
{
    [Procedure("PlaySound")]
    public class PlaySoundProcedure : Procedure
    {
        /// <inheritdoc />
        public override bool Execute(IMiriTroEntity sender, EventContext context, Object_Event_Procedures objectProcedure, ProcedureParameters parameters,
            System.Threading.CancellationToken cancellationToken = default)
        {
            // The sound plays when the server lacks the audio-notifications feature, or when that
            // feature exists and notifications are enabled.
            if (!ServerFeaturesManager.AUDIO_NOTIFICATIONS.Supports() || EventContext.AudioNotificationsEnabled)
                DependencyService.Get<ISoundService>().Play(parameters.GetParam<string>(0));

            return true;
        }
    }
}
