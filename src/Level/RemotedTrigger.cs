/*
 * Forwards trigger entries: when a collider with a listed tag enters, each object in messageList
 * receives RemotedTriggerEnter with the entering GameObject.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Metro2.Level
{
	public class RemotedTrigger : MonoBehaviour
	{
		public List<GameObject> messageList;
		public List<string> tags;

		//--------------------------------------------------------------------------------------------------------------------------------------------

		private void OnTriggerEnter(Collider other)
		{
			if (tags.Contains(other.tag) && messageList != null && messageList.Count > 0)
			{
				foreach (var go in messageList)
				{
                    // Receivers without that method are skipped without error.
                    go.SendMessage("RemotedTriggerEnter", other.gameObject, SendMessageOptions.DontRequireReceiver);
                }
			}
		}
	}
}
