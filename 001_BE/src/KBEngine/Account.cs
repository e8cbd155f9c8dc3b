/*
 * Client-side account entity that links UI events to server calls. On init it subscribes to create
 * and enter events, reads the stored avatar id, reports login success and tries to enter the game.
 * A zero id sends nothing, and a create result of 0 retries entering.
 */
namespace KBEngine
{
	using UnityEngine;
	
	public class Account : Entity
	{
        public Account()
        {
        }

        public ulong avatardbid
        {
            get; set;
        }

		public override void __init__()
		{
            Event.registerIn(EventName.Account.CreateCharacter, this, nameof(CreateAvatar));
            Event.registerIn(EventName.Account.EnterGame, this, nameof(EnterGame));

            avatardbid = (ulong)getDefinedProperty("avatar_dbid");
            Event.fireOut(EventName.UI.Base.onLoginSuccessfully, this);

            EnterGame();
        }

        public void EnterGame()
        {
            // A zero id is re-read so an id stored after __init__ is picked up.
            if (avatardbid == 0)
            {
                avatardbid = (ulong)getDefinedProperty("avatar_dbid");
            }

            if (avatardbid > 0)
            {
                baseCall("reqEnterGame", new object[] { });
            }
        }

        public void CreateAvatar(string AvatarName, uint iconId, string cpid)
        {
            baseCall("reqCreateAvatar", new object[] { AvatarName, iconId, cpid });
        }

        public void onCreateAvatarResult(ushort refcode)
        {
            if (refcode == 0)
            {
                EnterGame();
            }

            // The UI gets every result code, success or not.
            Event.fireOut(EventName.UI.Base.onCreateAvatarResult, refcode);
        }

        public override void onDestroy()
        {
            // Drops the registrations from __init__ so events stop reaching this entity.
            Event.deregisterIn(this);
        }
    }
} 
