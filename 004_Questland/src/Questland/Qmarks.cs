/*
 * Holds Qmark objects built from QmarkData and finds them by type or by name. AreSame and Create
 * let the base container recognise and build entries. Show looks a qmark up by name and opens its
 * description popup only if one exists.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class Qmarks : MultiDataContainer<Qmark, QmarkData>
    {
        protected override bool AreSame(QmarkData a, QmarkData b)
        {
            // Two entries count as the same only when both Type and Name match.
            return (a.Type == b.Type)
                   && (a.Name == b.Name);
        }

        protected override Qmark Create(QmarkData data)
        {
            return DataObject<QmarkData>.Create<Qmark>(data);
        }

        /// <summary>
        /// Unknown disables the type test and a null or empty name disables the name test. The
        /// objects are scanned in list order, and the first one matching either test is returned.
        /// </summary>
        public Qmark Get(QmarkType type, string name)
        {
            for (int i = 0; i < Objects.Count; i++)
            {
                Qmark q = Objects[i];

                if (type != QmarkType.Unknown && q.Type == type)
                {
                    return q;
                }

                if (!string.IsNullOrEmpty(name) && q.Data.Name == name)
                {
                    return q;
                }
            }
            
            return null;
        }

        public bool Show(string qmarkName)
        {
            // Passing Unknown makes this a name-only lookup; with no match, false is returned and
            // no popup is shown.
            Qmark qmark = Get(QmarkType.Unknown, qmarkName);

            if (qmark == null)
            {
                return false;
            }

            PopupManager.Instance.ShowPopup(PopupType.QmarkDescription, new QLQmarkPopupBehaviour.Config 
            {
                QmarkName = qmarkName
            });
            
            return true;
        }
    }
}
