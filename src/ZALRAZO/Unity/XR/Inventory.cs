/*
 * Keeps a list of GameObjects for a user and announces each change through NotifyManager with an
 * added or removed message.
 */
namespace ZALRAZO.Unity.XR
{
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// Container to handle any virtual item 
	/// </summary>
	public class Inventory : MonoBehaviour, IUserInventory
    {
        #region Property backings
        private IUser _activeUser;

        private List<GameObject> _items = new List<GameObject>();

        #endregion

        #region Public Methods
        public IUser activeUser
        {
            get
            {
                return _activeUser;
            }

            set
            {
                _activeUser = value;
            }
        }
        
        /// <summary>
        /// Returns the live list; changes made through it send no notifications.
        /// </summary>
        public List<GameObject> items
        {
            get
            {
                return _items;
            }
        }
        #endregion
        #region IUserItem implementation

        /// <summary>
        /// Allows duplicates and sends the added message every time.
        /// </summary>
        public void Add(GameObject item)
        {
            _items.Add(item);
            NotifyManager.SendMessage(this, "added", item);
        }

        /// <summary>
        /// Removes the first matching entry and sends the removed message only when something was
        /// removed.
        /// </summary>
        public bool Remove(GameObject item)
        {
            bool success = _items.Remove(item);
            if (success) {
                NotifyManager.SendMessage(this, "removed", item);
            }
            return success;
        }
        #endregion
    }
}
