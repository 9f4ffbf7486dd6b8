/*
 * Event kinds with explicit codes that skip numbers; each member except Invalid carries an Event
 * attribute holding its display name.
 */
using MiriTro.Attributes;

namespace MiriTro.Enumerations
{
    public enum EventTypes
    {
        /// <summary>
        /// No member is zero, so default(EventTypes) matches no named value.
        /// </summary>
        Invalid = -1,

        [Event("Click")]
        Click = 1,

        [Event("SelectedIndexChanged")]
        SelectedIndexChanged = 3,

        [Event("Form Load (Before Data)")]
        FormLoad_BeforeData = 6,

        [Event("Form Load (After Data)")]
        FormLoad_AfterData = 7,

        [Event("Edit Ended")]
        EditEnded = 8,

        [Event("Form Close")]
        FormClose = 10,

        [Event("Value Changed")]
        ValueChanged = 11,

        [Event("Form Load (After Init)")]
        FormLoad_AfterInit = 15,

        [Event("Form Load (Before Init)")]
        FormLoad_BeforeInit = 40
    }
}
