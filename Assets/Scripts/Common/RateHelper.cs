/*
 * Sets both vote flags on the current database's player and saves the database before opening the
 * store page through Application.OpenURL.
 */
using GameModel;
using UnityEngine;

namespace Assets.Scripts.Common
{
    public static class RateHelper
    {
        public static void Rate()
        {
            Database db = Persistence.Database;
            db.Player.DisabledVote = true;
            db.Player.CastedVote = true;
            Persistence.SaveDatabase();
            Application.OpenURL("market://details?id=com.RalmeNo.Bridge");
        }
    }
}
