/*
 * Links an entity to its form, panel and object; NullMiriTroEntity.Value is the only instance of
 * the null entity, and all three of its links are null.
 */
using MiriTro.ServerModels;
using MiriTro.Utilities;

namespace MiriTro.Interfaces
{
    public class NullMiriTroEntity : IMiriTroEntity
    {
        private NullMiriTroEntity()
        {
        }

        IMiriTroForm IMiriTroEntity.MiriTroForm => null;
        IMiriTroPanel IMiriTroEntity.MiriTroPanel => null;
        IMiriTroObject IMiriTroEntity.MiriTroObject => null;

        public static NullMiriTroEntity Value { get; } = new NullMiriTroEntity();
    }

    public interface IMiriTroEntity
    {
        IMiriTroForm MiriTroForm { get; }
        IMiriTroPanel MiriTroPanel { get; }
        IMiriTroObject MiriTroObject { get; }

        /// <summary>
        /// Uses the object's selected item when the object exposes one, otherwise the form members'
        /// ItemID; yields null for NullMiriTroEntity.Value.
        /// </summary>
        DataID ItemID => (MiriTroObject as IMiriTroObjectSelectableItemID)?.SelectedItemID
                            ?? MiriTroForm?.MiriTroFormMembers?.ItemID;
    }
}
