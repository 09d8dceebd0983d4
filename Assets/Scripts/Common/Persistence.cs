/*
 * Keeps the player's user model and the selected database in memory, and reads and writes them as
 * files under Unity's persistent data path. The static constructor loads the user model once. The
 * Database property loads the database named by the user model's selection when it is first read,
 * and keeps it cached until the selection's file name changes. Both loaders fall back to a new
 * object when the file is missing or unreadable. SaveUser and SaveDatabase overwrite the files
 * with the in-memory state.
 */
using System;
using System.IO;
using GameModel;
using GameSerializer;
using ProtoBuf.Meta;
using UnityEngine;

namespace Assets.Scripts.Common
{
    public static class Persistence
    {
        /// <summary>
        /// A single serializer instance handles every load, save and clone in this class.
        /// </summary>
        private static readonly GameModelSerializer Serializer = new GameModelSerializer();

        /// <summary>
        /// Runs once, before any member is first used, so UserModel is set by the time Database,
        /// SaveUser or other callers read it. A file that fails to deserialize is logged and
        /// replaced by a new model, so start-up carries on.
        /// </summary>
        static Persistence()
        {
            persistentDataPath = Application.persistentDataPath;
            savePath = persistentDataPath + "/game.data";

            if (File.Exists(savePath))
            {
                using (FileStream s = File.OpenRead(savePath))
                {
                    UserModel = DeserializeSafe<UserModel>(s) ?? new UserModel(true);
                }
            }
            else
            {
                UserModel = new UserModel(true);
            }

            // Runs for both loaded and newly created models, so later code can treat them the same
            // way.
            UserModel.UpdateAfterDeserialization();
        }

        public static UserModel UserModel { get; private set; }

        /// <summary>
        /// The database is cached by file name. Changing UserModel.SelectedDatabase makes the next
        /// read load or create that file. Edits to the old database are lost unless SaveDatabase
        /// ran before that read.
        /// </summary>
        public static Database Database
        {
            get
            {
                // The cache is used only while the selection still names the cached database's
                // file.
                if (currentDatabase != null &&
                    currentDatabase.FileName == UserModel.SelectedDatabase.FileName)
                {
                    return currentDatabase;
                }

                string filePath = persistentDataPath + "/" + UserModel.SelectedDatabase.FileName;

                if (File.Exists(filePath))
                {
                    using (FileStream s = File.OpenRead(filePath))
                    {
                        currentDatabase = DeserializeSafe<Database>(s) ??
                                          new Database(UserModel.SelectedDatabase.FileName, UserModel.SelectedDatabase.Name);
                    }
                }
                else
                {
                    currentDatabase = new Database(UserModel.SelectedDatabase.FileName, UserModel.SelectedDatabase.Name);
                }

                // A loaded database whose stored file name differs from the selection is thrown
                // away and replaced by an empty one. Without this, the cache check above would
                // never match and the file would be reloaded on every read.
                if (currentDatabase.FileName != UserModel.SelectedDatabase.FileName)
                {
                    currentDatabase = new Database(UserModel.SelectedDatabase.FileName, UserModel.SelectedDatabase.Name);
                }

                currentDatabase.UpdateAfterDeserialization();
                return currentDatabase;
            }
        }

        private static readonly string savePath;
        private static Database currentDatabase;
        private static readonly string persistentDataPath;

        /// <summary>
        /// Logs any deserialization error and returns null instead of throwing, and callers use ??
        /// to put a new object in its place. The class constraint makes default(T) null.
        /// </summary>
        private static T DeserializeSafe<T>(Stream strm) where T : class
        {
            try
            {
                return (T) Serializer.Deserialize(strm, null, typeof (T));
            }
            catch (Exception ex)
            {
                Debug.LogError("Can't deserialize: " + ex);
                return default(T);
            }
        }

        /// <summary>
        /// Returns a deep copy made by the shared serializer, cast back to T.
        /// </summary>
        public static T Clone<T>(T obj)
        {
            return (T) Serializer.DeepClone(obj);
        }

        /// <summary>
        /// File.Create truncates an existing file, so the whole user model is written out again
        /// each time.
        /// </summary>
        public static void SaveUser()
        {
            using (FileStream s = File.Create(savePath))
            {
                Serializer.Serialize(s, UserModel);
            }
        }

        /// <summary>
        /// Nothing is written until Database has been read at least once. The file name comes from
        /// the cached database, so a changed selection does not overwrite the newly selected file.
        /// </summary>
        public static void SaveDatabase()
        {
            if (currentDatabase == null)
            {
                return;
            }

            using (FileStream s = File.Create(persistentDataPath + "/" + currentDatabase.FileName))
            {
                Serializer.Serialize(s, currentDatabase);
            }
        }

        /// <summary>
        /// Reads a TextAsset from Unity's Resources folders and deserializes its bytes. As in
        /// DeserializeSafe, a deserialization error gives null.
        /// </summary>
        public static T LoadData<T>(string fileName) where T : class
        {
            var levelDataAsset = Resources.Load<TextAsset>(fileName);
            using (var s = new MemoryStream(levelDataAsset.bytes))
            {
                return DeserializeSafe<T>(s);
            }
        }
    }
}
