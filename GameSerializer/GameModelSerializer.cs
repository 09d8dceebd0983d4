/*
 * Reads and writes the GameModel types in protocol-buffer form through protobuf-net, with one
 * static Write and one Read overload per type. As a TypeModel, the class maps each supported type
 * to its index in knownTypes. The library then calls Serialize or Deserialize with that key, and
 * each call dispatches to the matching overload. Write methods emit field headers and values, and
 * they open a length-delimited sub-item for each nested object, list element or dictionary entry.
 * Read methods loop over field headers until the current message ends, skip fields they do not
 * know, and merge into any instance they are given. Enums are converted to and from fixed wire
 * numbers, and a value that has no mapping raises the library's enum exception.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;
using GameModel;

#pragma warning disable 1591, 0612, 3021, 8981

namespace GameSerializer
{

    /// <summary>
    /// Supporting a type needs three parts kept in step: a slot in knownTypes, a case with that
    /// slot's number in both Serialize and Deserialize, and a Write/Read overload pair. The
    /// instance itself holds no state.
    /// </summary>
    public sealed class GameModelSerializer : TypeModel
    {
        /// <summary>
        /// An entry's position in this array is its type key, and the numbers in the Serialize and
        /// Deserialize switches refer to these positions. For example, KeyValuePair&lt;int, int&gt;
        /// is at index 12 and is handled by case 12 in each switch. Reordering or removing an entry
        /// shifts every later key. Appending a new type at the end leaves the existing keys
        /// unchanged.
        /// </summary>
        private static readonly Type[] knownTypes = new Type[] {
            typeof(global::GameModel.BlockData), // 0
            typeof(global::GameModel.Database), // 1
            typeof(global::GameModel.LevelData), // 2
            typeof(global::GameModel.PlayerData), // 3
            typeof(global::GameModel.Point), // 4
            typeof(global::GameModel.ScoreRow), // 5
            typeof(global::GameModel.UserModel), // 6
            typeof(global::GameModel.UserName), // 7
            typeof(global::GameModel.WorldData), // 8
            typeof(global::GameModel.BlockType), // 9
            typeof(global::System.Collections.Generic.KeyValuePair<global::GameModel.TutorialType, bool>), // 10
            typeof(global::System.Collections.Generic.KeyValuePair<int, global::GameModel.LevelData>), // 11
            typeof(global::System.Collections.Generic.KeyValuePair<int, int>), // 12
            typeof(global::System.Collections.Generic.KeyValuePair<int, bool>), // 13
            typeof(global::GameModel.TutorialType), // 14
        };
        /// <summary>
        /// Returns the type's position in knownTypes, or -1 when the type is not listed.
        /// Array.IndexOf compares Type objects for exact equality, so a subclass of a listed class
        /// gets -1 rather than its base class's key.
        /// </summary>
        protected override int GetKeyImpl(Type type)
        {
            return Array.IndexOf(knownTypes, type);
        }

        public GameModelSerializer()
        {
        }

        /// <summary>
        /// Writes a BlockType as field 1 of its own message. Each member is translated to a fixed
        /// wire number: the first seven cases map to 0 through 6, Target maps to 1000 and Exit to
        /// 1100. A value that no case names, such as (BlockType)42, reaches the default branch, and
        /// ThrowEnumException raises the library's enum error.
        /// </summary>
        static void Write(global::GameModel.BlockType value, ProtoBuf.ProtoWriter dest)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
            switch (value)
            {
                case global::GameModel.BlockType.None:
                    ProtoWriter.WriteInt32(0, dest);
                    break;
                case global::GameModel.BlockType.BridgeButton:
                    ProtoWriter.WriteInt32(1, dest);
                    break;
                case global::GameModel.BlockType.PresserButton:
                    ProtoWriter.WriteInt32(2, dest);
                    break;
                case global::GameModel.BlockType.DropBlockButton:
                    ProtoWriter.WriteInt32(3, dest);
                    break;
                case global::GameModel.BlockType.UndoButton:
                    ProtoWriter.WriteInt32(4, dest);
                    break;
                case global::GameModel.BlockType.RemoveButton:
                    ProtoWriter.WriteInt32(5, dest);
                    break;
                case global::GameModel.BlockType.G:
                    ProtoWriter.WriteInt32(6, dest);
                    break;
                case global::GameModel.BlockType.Target:
                    ProtoWriter.WriteInt32(1000, dest);
                    break;
                case global::GameModel.BlockType.Exit:
                    ProtoWriter.WriteInt32(1100, dest);
                    break;
                default:
                    ProtoWriter.ThrowEnumException(dest, value);
                    break;
            }
        }
        /// <summary>
        /// Expects the reader to be positioned on the raw number, because it calls ReadInt32
        /// without reading a field header first. The incoming value is never used. For example, a
        /// raw 1100 becomes Exit, 3 becomes DropBlockButton, and 7 reaches the default branch and
        /// throws.
        /// </summary>
        static global::GameModel.BlockType Read(global::GameModel.BlockType value, ProtoReader source)
        {
            // Every matched case overwrites this starting value, so it is returned unchanged only
            // if no case assigns it.
            global::GameModel.BlockType result = default(global::GameModel.BlockType);
            int raw = source.ReadInt32();
            switch (raw)
            {
                case 0: result = global::GameModel.BlockType.None; break;
                case 1: result = global::GameModel.BlockType.BridgeButton; break;
                case 2: result = global::GameModel.BlockType.PresserButton; break;
                case 3: result = global::GameModel.BlockType.DropBlockButton; break;
                case 4: result = global::GameModel.BlockType.UndoButton; break;
                case 5: result = global::GameModel.BlockType.RemoveButton; break;
                case 6: result = global::GameModel.BlockType.G; break;
                case 1000: result = global::GameModel.BlockType.Target; break;
                case 1100: result = global::GameModel.BlockType.Exit; break;
                default: source.ThrowEnumException(typeof(global::GameModel.BlockType), raw); break;
            }
            return result;
        }
        /// <summary>
        /// Encodes one CompletedTutorials entry as a two-field message: field 1 holds the
        /// TutorialType wire number and field 2 holds the flag. Unlike the class writers, this
        /// writer always emits both fields, even for TargetShouldBeReached (wire 0) or a false
        /// flag. For example, the pair (StepSoundEffect, true) becomes field 1 = 400 and field 2 =
        /// true.
        /// </summary>
        static void Write(global::System.Collections.Generic.KeyValuePair<global::GameModel.TutorialType, bool> value, ProtoBuf.ProtoWriter dest)
        {
            global::GameModel.TutorialType key = value.Key;
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
            // Uses the same member-to-number table as the standalone TutorialType writer and both
            // TutorialType readers. If a member is added or renumbered, all four switches must
            // change together, or stored data will not read back.
            switch (key)
            {
                case global::GameModel.TutorialType.TargetShouldBeReached:
                    ProtoWriter.WriteInt32(0, dest);
                    break;
                case global::GameModel.TutorialType.DraggingAndStacking:
                    ProtoWriter.WriteInt32(100, dest);
                    break;
                case global::GameModel.TutorialType.DraggingAndStacking100Points:
                    ProtoWriter.WriteInt32(200, dest);
                    break;
                case global::GameModel.TutorialType.DraggingAndStacking50Points:
                    ProtoWriter.WriteInt32(300, dest);
                    break;
                case global::GameModel.TutorialType.StepSoundEffect:
                    ProtoWriter.WriteInt32(400, dest);
                    break;
                case global::GameModel.TutorialType.TileDeletionTutorial:
                    ProtoWriter.WriteInt32(500, dest);
                    break;
                default:
                    ProtoWriter.ThrowEnumException(dest, key);
                    break;
            }

            bool field_value = value.Value;
            ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(field_value, dest);
        }
        /// <summary>
        /// Reads fields until ReadFieldHeader returns 0, which marks the end of the enclosing
        /// sub-item. Fields may therefore arrive in any order, and if a field is repeated its last
        /// occurrence wins. Key and flag start from the passed pair, which callers supply as
        /// default. A missing field 1 leaves the key as TutorialType's zero value, and a missing
        /// field 2 leaves the flag false.
        /// </summary>
        static global::System.Collections.Generic.KeyValuePair<global::GameModel.TutorialType, bool> Read(global::System.Collections.Generic.KeyValuePair<global::GameModel.TutorialType, bool> value, ProtoReader source)
        {
            global::GameModel.TutorialType key = value.Key;
            bool val = value.Value;
            int field;
            while ((field = source.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        int raw = source.ReadInt32();
                        switch (raw)
                        {
                            case 0: key = global::GameModel.TutorialType.TargetShouldBeReached; break;
                            case 100: key = global::GameModel.TutorialType.DraggingAndStacking; break;
                            case 200: key = global::GameModel.TutorialType.DraggingAndStacking100Points; break;
                            case 300: key = global::GameModel.TutorialType.DraggingAndStacking50Points; break;
                            case 400: key = global::GameModel.TutorialType.StepSoundEffect; break;
                            case 500: key = global::GameModel.TutorialType.TileDeletionTutorial; break;
                            // A number outside 0, 100, 200, 300, 400 and 500, such as 150, throws
                            // instead of producing an unnamed enum value.
                            default: source.ThrowEnumException(typeof(global::GameModel.TutorialType), raw); break;
                        }
                        break;
                    case 2: val = source.ReadBoolean(); break;
                    // Any field other than 1 and 2 is skipped, so an entry that carries extra
                    // fields still loads.
                    default: source.SkipField(); break;
                }
            return new global::System.Collections.Generic.KeyValuePair<global::GameModel.TutorialType, bool>(key, val);
        }
        /// <summary>
        /// Writes one Levels entry. The int key always goes into field 1, even when it is 0. The
        /// LevelData goes into a nested field 2 only when it is not null. A null level therefore
        /// produces an entry with only a key, and the reader turns that back into a pair with a
        /// null value.
        /// </summary>
        static void Write(global::System.Collections.Generic.KeyValuePair<int, global::GameModel.LevelData> value, ProtoBuf.ProtoWriter dest)
        {
            int field_key = value.Key;
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
            ProtoWriter.WriteInt32(field_key, dest);
            global::GameModel.LevelData field_value = value.Value;
            if (field_value is not null)
            {
                ProtoWriter.WriteFieldHeader(2, WireType.String, dest);
                // The level object is handed to StartSubItem, and the returned token must reach
                // EndSubItem after the nested write. That pairing closes the length-delimited
                // field. Every StartSubItem in this class is matched this way.
                SubItemToken token = ProtoWriter.StartSubItem(field_value, dest);
                Write(field_value, dest);
                ProtoWriter.EndSubItem(token, dest);
            }
        }
        /// <summary>
        /// For field 2, the nested message is read starting from the current value, which is null
        /// on the default pair. LevelData's reader therefore creates a fresh instance. If the
        /// fields are absent, the result is key 0 with a null level.
        /// </summary>
        static global::System.Collections.Generic.KeyValuePair<int, global::GameModel.LevelData> Read(global::System.Collections.Generic.KeyValuePair<int, global::GameModel.LevelData> value, ProtoReader source)
        {
            int key = value.Key;
            global::GameModel.LevelData val = value.Value;
            int field;
            while ((field = source.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1: key = source.ReadInt32(); break;
                    case 2:
                        global::GameModel.LevelData currentLevel = val;
                        SubItemToken token = ProtoReader.StartSubItem(source);
                        global::GameModel.LevelData readLevel = Read(currentLevel, source);
                        ProtoReader.EndSubItem(token, source);
                        // LevelData's reader always returns an instance, so when field 2 is
                        // present val is always replaced here.
                        if (readLevel is not null) val = readLevel; break;
                    default: source.SkipField(); break;
                }
            return new global::System.Collections.Generic.KeyValuePair<int, global::GameModel.LevelData>(key, val);
        }
        /// <summary>
        /// Writes a MapStars entry with both ints always present, zeros included. For example, key
        /// 3 with value 0 produces field 1 = 3 and field 2 = 0.
        /// </summary>
        static void Write(global::System.Collections.Generic.KeyValuePair<int, int> value, ProtoBuf.ProtoWriter dest)
        {
            int field_key = value.Key;
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
            ProtoWriter.WriteInt32(field_key, dest);
            int field_value = value.Value;
            ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
            ProtoWriter.WriteInt32(field_value, dest);
        }
        /// <summary>
        /// Reads a MapStars entry. Unknown fields are skipped, and absent fields keep the starting
        /// pair's key and value, which are 0 and 0 when called with default.
        /// </summary>
        static global::System.Collections.Generic.KeyValuePair<int, int> Read(global::System.Collections.Generic.KeyValuePair<int, int> value, ProtoReader source)
        {
            int key = value.Key;
            int val = value.Value;
            int field;
            while ((field = source.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1: key = source.ReadInt32(); break;
                    case 2: val = source.ReadInt32(); break;
                    default: source.SkipField(); break;
                }
            return new global::System.Collections.Generic.KeyValuePair<int, int>(key, val);
        }
        /// <summary>
        /// Writes a MapInterstitials entry. The key and flag are written unconditionally, so a
        /// false flag still appears as field 2.
        /// </summary>
        static void Write(global::System.Collections.Generic.KeyValuePair<int, bool> value, ProtoBuf.ProtoWriter dest)
        {
            int field_key = value.Key;
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
            ProtoWriter.WriteInt32(field_key, dest);
            bool field_value = value.Value;
            ProtoWriter.WriteFieldHeader(2, WireType.Variant, dest);
            ProtoWriter.WriteBoolean(field_value, dest);
        }
        /// <summary>
        /// Follows the same loop as the int/int entry reader, except that field 2 is decoded as a
        /// bool. A missing field 2 yields false from the default pair.
        /// </summary>
        static global::System.Collections.Generic.KeyValuePair<int, bool> Read(global::System.Collections.Generic.KeyValuePair<int, bool> value, ProtoReader source)
        {
            int key = value.Key;
            bool val = value.Value;
            int field;
            while ((field = source.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1: key = source.ReadInt32(); break;
                    case 2: val = source.ReadBoolean(); break;
                    default: source.SkipField(); break;
                }
            return new global::System.Collections.Generic.KeyValuePair<int, bool>(key, val);
        }
        /// <summary>
        /// Writes a standalone TutorialType wrapped as field 1. TargetShouldBeReached becomes 0 and
        /// the other members become 100, 200, 300, 400 and 500 in the order the switch lists them.
        /// Any other value throws through ThrowEnumException.
        /// </summary>
        static void Write(global::GameModel.TutorialType value, ProtoBuf.ProtoWriter dest)
        {
            ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
            switch (value)
            {
                case global::GameModel.TutorialType.TargetShouldBeReached:
                    ProtoWriter.WriteInt32(0, dest);
                    break;
                case global::GameModel.TutorialType.DraggingAndStacking:
                    ProtoWriter.WriteInt32(100, dest);
                    break;
                case global::GameModel.TutorialType.DraggingAndStacking100Points:
                    ProtoWriter.WriteInt32(200, dest);
                    break;
                case global::GameModel.TutorialType.DraggingAndStacking50Points:
                    ProtoWriter.WriteInt32(300, dest);
                    break;
                case global::GameModel.TutorialType.StepSoundEffect:
                    ProtoWriter.WriteInt32(400, dest);
                    break;
                case global::GameModel.TutorialType.TileDeletionTutorial:
                    ProtoWriter.WriteInt32(500, dest);
                    break;
                default:
                    ProtoWriter.ThrowEnumException(dest, value);
                    break;
            }
        }
        /// <summary>
        /// Like the BlockType reader, this reads the raw int with no field header and ignores the
        /// incoming value. It throws for any number other than the six mapped ones.
        /// </summary>
        static global::GameModel.TutorialType Read(global::GameModel.TutorialType value, ProtoReader source)
        {
            global::GameModel.TutorialType result = default(global::GameModel.TutorialType);
            int raw = source.ReadInt32();
            switch (raw)
            {
                case 0: result = global::GameModel.TutorialType.TargetShouldBeReached; break;
                case 100: result = global::GameModel.TutorialType.DraggingAndStacking; break;
                case 200: result = global::GameModel.TutorialType.DraggingAndStacking100Points; break;
                case 300: result = global::GameModel.TutorialType.DraggingAndStacking50Points; break;
                case 400: result = global::GameModel.TutorialType.StepSoundEffect; break;
                case 500: result = global::GameModel.TutorialType.TileDeletionTutorial; break;
                default: source.ThrowEnumException(typeof(global::GameModel.TutorialType), raw); break;
            }
            return result;
        }
        /// <summary>
        /// Writes a BlockData. BlockType goes into field 100 only when it differs from
        /// default(BlockType). Points A and B are always written as nested fields 200 and 300, even
        /// when both coordinates are zero, in which case each is an empty sub-message.
        /// </summary>
        static void Write(global::GameModel.BlockData value, ProtoBuf.ProtoWriter dest)
        {
            // The runtime type must be exactly BlockData. For any derived type, the library throws
            // before anything is written, because this model has no field that could record which
            // subtype was stored.
            if (value.GetType() != typeof(global::GameModel.BlockData)) TypeModel.ThrowUnexpectedSubtype(typeof(global::GameModel.BlockData), value.GetType());
            global::GameModel.BlockType field_BlockType = value.BlockType;
            // Skipping the default value keeps the message shorter. On read, a missing field 100
            // leaves BlockType as the newly constructed instance holds it.
            if (field_BlockType != default(global::GameModel.BlockType))
            {
                ProtoWriter.WriteFieldHeader(100, WireType.Variant, dest);
                // Uses the same member-to-number table as the standalone BlockType writer and
                // readers, and the four switches must stay identical.
                switch (field_BlockType)
                {
                    case global::GameModel.BlockType.None:
                        ProtoWriter.WriteInt32(0, dest);
                        break;
                    case global::GameModel.BlockType.BridgeButton:
                        ProtoWriter.WriteInt32(1, dest);
                        break;
                    case global::GameModel.BlockType.PresserButton:
                        ProtoWriter.WriteInt32(2, dest);
                        break;
                    case global::GameModel.BlockType.DropBlockButton:
                        ProtoWriter.WriteInt32(3, dest);
                        break;
                    case global::GameModel.BlockType.UndoButton:
                        ProtoWriter.WriteInt32(4, dest);
                        break;
                    case global::GameModel.BlockType.RemoveButton:
                        ProtoWriter.WriteInt32(5, dest);
                        break;
                    case global::GameModel.BlockType.G:
                        ProtoWriter.WriteInt32(6, dest);
                        break;
                    case global::GameModel.BlockType.Target:
                        ProtoWriter.WriteInt32(1000, dest);
                        break;
                    case global::GameModel.BlockType.Exit:
                        ProtoWriter.WriteInt32(1100, dest);
                        break;
                    default:
                        ProtoWriter.ThrowEnumException(dest, field_BlockType);
                        break;
                }
            }
            global::GameModel.Point field_A = value.A;
            ProtoWriter.WriteFieldHeader(200, WireType.String, dest);
            // Unlike the class-typed sub-items, Point gets no object to pass here and no subtype
            // check, so null is passed to StartSubItem, just as for the dictionary entries.
            SubItemToken token = ProtoWriter.StartSubItem(null, dest);
            Write(field_A, dest);
            ProtoWriter.EndSubItem(token, dest);

            global::GameModel.Point field_B = value.B;
            ProtoWriter.WriteFieldHeader(300, WireType.String, dest);
            token = ProtoWriter.StartSubItem(null, dest);
            Write(field_B, dest);
            ProtoWriter.EndSubItem(token, dest);
        }
        /// <summary>
        /// Creates the BlockData lazily. Each field branch, and the check after the loop,
        /// constructs the object and registers it with NoteObject if none was passed in, so the
        /// result is never null, even for an empty message. field_BlockType starts at default and
        /// is copied to the object only when field 100 appears.
        /// </summary>
        static global::GameModel.BlockData Read(global::GameModel.BlockData value, ProtoReader source)
        {
            global::GameModel.BlockType field_BlockType = default(global::GameModel.BlockType);
            SubItemToken token;
            int field;
            while ((field = source.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 100:
                        // Creating the object on its first field, rather than before the loop, is
                        // the pattern every class reader here repeats. NoteObject is called right
                        // after construction so the reader knows the new instance before any
                        // nested data is read.
                        if (value is null) { value = new global::GameModel.BlockData(); ProtoReader.NoteObject(value, source); }
                        int raw = source.ReadInt32();
                        switch (raw)
                        {
                            case 0: field_BlockType = global::GameModel.BlockType.None; break;
                            case 1: field_BlockType = global::GameModel.BlockType.BridgeButton; break;
                            case 2: field_BlockType = global::GameModel.BlockType.PresserButton; break;
                            case 3: field_BlockType = global::GameModel.BlockType.DropBlockButton; break;
                            case 4: field_BlockType = global::GameModel.BlockType.UndoButton; break;
                            case 5: field_BlockType = global::GameModel.BlockType.RemoveButton; break;
                            case 6: field_BlockType = global::GameModel.BlockType.G; break;
                            case 1000: field_BlockType = global::GameModel.BlockType.Target; break;
                            case 1100: field_BlockType = global::GameModel.BlockType.Exit; break;
                            default: source.ThrowEnumException(typeof(global::GameModel.BlockType), raw); break;
                        }
                        // Assigned after the switch, so if the default branch throws, the property
                        // keeps its previous value.
                        value.BlockType = field_BlockType;
                        break;
                    case 200:
                        if (value is null) { value = new global::GameModel.BlockData(); ProtoReader.NoteObject(value, source); }
                        // Point's reader starts from the current A and returns the updated point,
                        // which is then stored back into value.A. Coordinates missing from the
                        // stream keep their existing values. For example, a current A of (3, 0)
                        // and a stream that carries only Y = 5 gives (3, 5).
                        global::GameModel.Point currentA = value.A;
                        token = ProtoReader.StartSubItem(source);
                        global::GameModel.Point readA = Read(currentA, source);
                        ProtoReader.EndSubItem(token, source);
                        value.A = readA;
                        break;
                    case 300:
                        if (value is null) { value = new global::GameModel.BlockData(); ProtoReader.NoteObject(value, source); }
                        // Applies the same read-from-current-then-store step to B under field 300.
                        global::GameModel.Point currentB = value.B;
                        token = ProtoReader.StartSubItem(source);
                        global::GameModel.Point readB = Read(currentB, source);
                        ProtoReader.EndSubItem(token, source);
                        value.B = readB;
                        break;
                    default:
                        // An unrecognised field still creates the object before being skipped. A
                        // message that holds only unknown fields therefore yields an empty
                        // BlockData, not null.
                        if (value is null) { value = new global::GameModel.BlockData(); ProtoReader.NoteObject(value, source); }
                        source.SkipField();
                        break;
                }
            // Handles a message with no fields at all, so the caller always gets a registered
            // instance back.
            if (value is null) { value = new global::GameModel.BlockData(); ProtoReader.NoteObject(value, source); }
            return value;
        }
        /// <summary>
        /// Writes the Database root. VersionCode (100) and GameIdCycle (400) are omitted when zero,
        /// FileName (200) and UserName (300) when null, and the nested PlayerData (500) and
        /// WorldData (600) when null. An empty string is still written, so only null marks a name
        /// as absent.
        /// </summary>
        static void Write(global::GameModel.Database value, ProtoBuf.ProtoWriter dest)
        {
            if (value.GetType() != typeof(global::GameModel.Database)) TypeModel.ThrowUnexpectedSubtype(typeof(global::GameModel.Database), value.GetType());
            int field_VersionCode = value.VersionCode;
            if (field_VersionCode != default(int))
            {
                ProtoWriter.WriteFieldHeader(100, WireType.Variant, dest);
                ProtoWriter.WriteInt32(field_VersionCode, dest);
            }
            string field_FileName = value.FileName;
            if (field_FileName is not null)
            {
                ProtoWriter.WriteFieldHeader(200, WireType.String, dest);
                ProtoWriter.WriteString(field_FileName, dest);
            }
            string field_UserName = value.UserName;
            if (field_UserName is not null)
            {
                ProtoWriter.WriteFieldHeader(300, WireType.String, dest);
                ProtoWriter.WriteString(field_UserName, dest);
            }
            int field_GameIdCycle = value.GameIdCycle;
            if (field_GameIdCycle != default(int))
            {
                ProtoWriter.WriteFieldHeader(400, WireType.Variant, dest);
                ProtoWriter.WriteInt32(field_GameIdCycle, dest);
            }
            SubItemToken token;
            global::GameModel.PlayerData field_Player = value.Player;
            if (field_Player is not null)
            {
                ProtoWriter.WriteFieldHeader(500, WireType.String, dest);
                // Class-typed sub-items hand their own instance to StartSubItem. The value-typed
                // points and dictionary entries hand null instead.
                token = ProtoWriter.StartSubItem(field_Player, dest);
                Write(field_Player, dest);
                ProtoWriter.EndSubItem(token, dest);
            }
            global::GameModel.WorldData field_World = value.World;
            if (field_World is not null)
            {
                ProtoWriter.WriteFieldHeader(600, WireType.String, dest);
                token = ProtoWriter.StartSubItem(field_World, dest);
                Write(field_World, dest);
                ProtoWriter.EndSubItem(token, dest);
            }
        }
        /// <summary>
        /// Merges into value when one is supplied. Scalar fields overwrite, and a string keeps its
        /// old value if ReadString yields null. Player and World are read into the existing nested
        /// objects instead of being replaced by fresh ones, so nested fields that are absent keep
        /// their current contents.
        /// </summary>
        static global::GameModel.Database Read(global::GameModel.Database value, ProtoReader source)
        {
            SubItemToken token;
            int field;
            while ((field = source.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 100:
                        if (value is null) { value = new global::GameModel.Database(); ProtoReader.NoteObject(value, source); }
                        value.VersionCode = source.ReadInt32();
                        break;
                    case 200:
                        if (value is null) { value = new global::GameModel.Database(); ProtoReader.NoteObject(value, source); }
                        // Because of the ?? fallback, a null from the reader never clears a
                        // FileName that is already set. The same rule applies to UserName below.
                        value.FileName = source.ReadString() ?? value.FileName;
                        break;
                    case 300:
                        if (value is null) { value = new global::GameModel.Database(); ProtoReader.NoteObject(value, source); }
                        value.UserName = source.ReadString() ?? value.UserName;
                        break;
                    case 400:
                        if (value is null) { value = new global::GameModel.Database(); ProtoReader.NoteObject(value, source); }
                        value.GameIdCycle = source.ReadInt32();
                        break;
                    case 500:
                        if (value is null) { value = new global::GameModel.Database(); ProtoReader.NoteObject(value, source); }
                        // Passing the current Player lets the nested reader update it in place.
                        // When there is no current Player, PlayerData's reader creates one.
                        global::GameModel.PlayerData currentPlayer = value.Player;
                        token = ProtoReader.StartSubItem(source);
                        global::GameModel.PlayerData readPlayer = Read(currentPlayer, source);
                        ProtoReader.EndSubItem(token, source);
                        // PlayerData's reader always returns an instance, so Player is assigned
                        // whenever field 500 appears.
                        if (readPlayer is not null) value.Player = readPlayer;
                        break;
                    case 600:
                        if (value is null) { value = new global::GameModel.Database(); ProtoReader.NoteObject(value, source); }
                        // Follows the same in-place merge for World. WorldData's reader likewise
                        // always returns an instance.
                        global::GameModel.WorldData currentWorld = value.World;
                        token = ProtoReader.StartSubItem(source);
                        global::GameModel.WorldData readWorld = Read(currentWorld, source);
                        ProtoReader.EndSubItem(token, source);
                        if (readWorld is not null) value.World = readWorld;
                        break;
                    default:
                        if (value is null) { value = new global::GameModel.Database(); ProtoReader.NoteObject(value, source); }
                        source.SkipField();
                        break;
                }
            if (value is null) { value = new global::GameModel.Database(); ProtoReader.NoteObject(value, source); }
            return value;
        }
        /// <summary>
        /// Writes each entry of Blocks as a separate field 100 sub-message, in list order. A null
        /// list and an empty list both write nothing. Either way, the reader then leaves Blocks as
        /// the new LevelData constructs it.
        /// </summary>
        static void Write(global::GameModel.LevelData value, ProtoBuf.ProtoWriter dest)
        {
            if (value.GetType() != typeof(global::GameModel.LevelData)) TypeModel.ThrowUnexpectedSubtype(typeof(global::GameModel.LevelData), value.GetType());
            List<global::GameModel.BlockData> field_Blocks = value.Blocks;
            if (field_Blocks is not null)
            {
                List<global::GameModel.BlockData>.Enumerator enumerator = field_Blocks.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var tmp = enumerator.Current;
                    ProtoWriter.WriteFieldHeader(100, WireType.String, dest);
                    SubItemToken token = ProtoWriter.StartSubItem(tmp, dest);
                    Write(tmp, dest);
                    ProtoWriter.EndSubItem(token, dest);
                }
            }
        }
        /// <summary>
        /// When field 100 appears, the do/while reads that element and then every immediately
        /// following field with the same number. Each one is its own BlockData sub-message read
        /// from null, so every block is a fresh object, and each is appended to the list.
        /// </summary>
        static global::GameModel.LevelData Read(global::GameModel.LevelData value, ProtoReader source)
        {
            SubItemToken token;
            int field;
            while ((field = source.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 100:
                        if (value is null) { value = new global::GameModel.LevelData(); ProtoReader.NoteObject(value, source); }
                        List<global::GameModel.BlockData> blocks = value.Blocks;
                        List<global::GameModel.BlockData> originalBlocks = blocks;
                        // Blocks are appended to an existing list rather than replacing it. If the
                        // LevelData already holds blocks, those stay in front of the newly read
                        // ones. A list is created only when Blocks is null.
                        if (blocks is null) blocks = new List<global::GameModel.BlockData>();
                        // The field number is saved so that TryReadFieldHeader accepts only
                        // further headers with that same number. The first header with a different
                        // number ends the inner loop and is handled by the outer switch.
                        int blocksField = source.FieldNumber;
                        do { token = ProtoReader.StartSubItem(source); var block = Read((global::GameModel.BlockData)null, source); ProtoReader.EndSubItem(token, source); blocks.Add(block); } while (source.TryReadFieldHeader(blocksField));
                        // The setter runs only for a newly created list. An existing list was
                        // filled in place and needs no assignment.
                        if (!ReferenceEquals(originalBlocks, blocks)) value.Blocks = blocks;
                        break;
                    default:
                        if (value is null) { value = new global::GameModel.LevelData(); ProtoReader.NoteObject(value, source); }
                        source.SkipField();
                        break;
                }
            if (value is null) { value = new global::GameModel.LevelData(); ProtoReader.NoteObject(value, source); }
            return value;
        }
        /// <summary>
        /// Writes PlayerData and skips every scalar that holds its default. A play time of 0.0,
        /// false bools and zero ints are not written. The double uses the 64-bit fixed wire type.
        /// CompletedTutorials is written as one field 200 entry message per pair, in the
        /// dictionary's enumeration order.
        /// </summary>
        static void Write(global::GameModel.PlayerData value, ProtoBuf.ProtoWriter dest)
        {
            if (value.GetType() != typeof(global::GameModel.PlayerData)) TypeModel.ThrowUnexpectedSubtype(typeof(global::GameModel.PlayerData), value.GetType());
            double field_PlayTimeSeconds = value.PlayTimeSeconds;
            if (field_PlayTimeSeconds != default(double))
            {
                ProtoWriter.WriteFieldHeader(100, WireType.Fixed64, dest);
                ProtoWriter.WriteDouble(field_PlayTimeSeconds, dest);
            }
            global::System.Collections.Generic.Dictionary<global::GameModel.TutorialType, bool> field_CompletedTutorials = value.CompletedTutorials;
            if (field_CompletedTutorials is not null)
            {
                global::System.Collections.Generic.Dictionary<global::GameModel.TutorialType, bool>.Enumerator enumerator = field_CompletedTutorials.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var tmp = enumerator.Current;
                    ProtoWriter.WriteFieldHeader(200, WireType.String, dest);
                    // Dictionary entries are KeyValuePair values, so null is passed to
                    // StartSubItem, and each pair is encoded by the two-field tutorial entry
                    // writer.
                    SubItemToken token = ProtoWriter.StartSubItem(null, dest);
                    Write(tmp, dest);
                    ProtoWriter.EndSubItem(token, dest);
                }
            }
            bool field_MusicOn = value.MusicOn;
            // Because false is never written, the reader cannot tell false apart from absent. A
            // missing field 300 leaves MusicOn as a new PlayerData sets it. The same holds for
            // SoundOn, ShowInterstitial, DisabledVote and CastedVote.
            if (field_MusicOn != default(bool))
            {
                ProtoWriter.WriteFieldHeader(300, WireType.Variant, dest);
                ProtoWriter.WriteBoolean(field_MusicOn, dest);
            }
            bool field_SoundOn = value.SoundOn;
            if (field_SoundOn != default(bool))
            {
                ProtoWriter.WriteFieldHeader(400, WireType.Variant, dest);
                ProtoWriter.WriteBoolean(field_SoundOn, dest);
            }
            int field_LevelIdUnlocked = value.LevelIdUnlocked;
            if (field_LevelIdUnlocked != default(int))
            {
                ProtoWriter.WriteFieldHeader(500, WireType.Variant, dest);
                ProtoWriter.WriteInt32(field_LevelIdUnlocked, dest);
            }
            int field_Skips = value.Skips;
            if (field_Skips != default(int))
            {
                ProtoWriter.WriteFieldHeader(600, WireType.Variant, dest);
                ProtoWriter.WriteInt32(field_Skips, dest);
            }
            int field_Solutions = value.Solutions;
            if (field_Solutions != default(int))
            {
                ProtoWriter.WriteFieldHeader(700, WireType.Variant, dest);
                ProtoWriter.WriteInt32(field_Solutions, dest);
            }
            bool field_ShowInterstitial = value.ShowInterstitial;
            if (field_ShowInterstitial != default(bool))
            {
                ProtoWriter.WriteFieldHeader(800, WireType.Variant, dest);
                ProtoWriter.WriteBoolean(field_ShowInterstitial, dest);
            }
            int field_InterstitialLevelId = value.InterstitialLevelId;
            if (field_InterstitialLevelId != default(int))
            {
                ProtoWriter.WriteFieldHeader(900, WireType.Variant, dest);
                ProtoWriter.WriteInt32(field_InterstitialLevelId, dest);
            }
            bool field_DisabledVote = value.DisabledVote;
            if (field_DisabledVote != default(bool))
            {
                // The field numbers jump here to 10000 and 10100. They are only tags, and they
                // must match the reader's cases exactly.
                ProtoWriter.WriteFieldHeader(10000, WireType.Variant, dest);
                ProtoWriter.WriteBoolean(field_DisabledVote, dest);
            }
            bool field_CastedVote = value.CastedVote;
            if (field_CastedVote != default(bool))
            {
                ProtoWriter.WriteFieldHeader(10100, WireType.Variant, dest);
                ProtoWriter.WriteBoolean(field_CastedVote, dest);
            }
        }
        /// <summary>
        /// Reads PlayerData with the same lazy creation as the other class readers. Scalars
        /// overwrite the current values, and each run of field 200 entries is added to
        /// CompletedTutorials.
        /// </summary>
        static global::GameModel.PlayerData Read(global::GameModel.PlayerData value, ProtoReader source)
        {
            SubItemToken token;
            int field;
            while ((field = source.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 100:
                        if (value is null) { value = new global::GameModel.PlayerData(); ProtoReader.NoteObject(value, source); }
                        value.PlayTimeSeconds = source.ReadDouble();
                        break;
                    case 200:
                        if (value is null) { value = new global::GameModel.PlayerData(); ProtoReader.NoteObject(value, source); }
                        global::System.Collections.Generic.Dictionary<global::GameModel.TutorialType, bool> tutorials = value.CompletedTutorials;
                        global::System.Collections.Generic.Dictionary<global::GameModel.TutorialType, bool> originalTutorials = tutorials;
                        if (tutorials is null) tutorials = new global::System.Collections.Generic.Dictionary<global::GameModel.TutorialType, bool>();
                        int tutorialsField = source.FieldNumber;
                        // Entries are added through the dictionary's
                        // ICollection<KeyValuePair>.Add, which throws when the key is already
                        // present. The load fails instead of overwriting if the stream holds the
                        // same tutorial twice, or if the existing dictionary already contains a
                        // key being read.
                        do { token = ProtoReader.StartSubItem(source); var entry = Read(default(global::System.Collections.Generic.KeyValuePair<global::GameModel.TutorialType, bool>), source); ProtoReader.EndSubItem(token, source); ((ICollection<global::System.Collections.Generic.KeyValuePair<global::GameModel.TutorialType, bool>>)tutorials).Add(entry); } while (source.TryReadFieldHeader(tutorialsField));
                        // Only a dictionary created here needs to be assigned back. An existing
                        // one was filled in place.
                        if (!ReferenceEquals(originalTutorials, tutorials)) value.CompletedTutorials = tutorials;
                        break;
                    case 300:
                        if (value is null) { value = new global::GameModel.PlayerData(); ProtoReader.NoteObject(value, source); }
                        value.MusicOn = source.ReadBoolean();
                        break;
                    case 400:
                        if (value is null) { value = new global::GameModel.PlayerData(); ProtoReader.NoteObject(value, source); }
                        value.SoundOn = source.ReadBoolean();
                        break;
                    case 500:
                        if (value is null) { value = new global::GameModel.PlayerData(); ProtoReader.NoteObject(value, source); }
                        value.LevelIdUnlocked = source.ReadInt32();
                        break;
                    case 600:
                        if (value is null) { value = new global::GameModel.PlayerData(); ProtoReader.NoteObject(value, source); }
                        value.Skips = source.ReadInt32();
                        break;
                    case 700:
                        if (value is null) { value = new global::GameModel.PlayerData(); ProtoReader.NoteObject(value, source); }
                        value.Solutions = source.ReadInt32();
                        break;
                    case 800:
                        if (value is null) { value = new global::GameModel.PlayerData(); ProtoReader.NoteObject(value, source); }
                        value.ShowInterstitial = source.ReadBoolean();
                        break;
                    case 900:
                        if (value is null) { value = new global::GameModel.PlayerData(); ProtoReader.NoteObject(value, source); }
                        value.InterstitialLevelId = source.ReadInt32();
                        break;
                    case 10000:
                        if (value is null) { value = new global::GameModel.PlayerData(); ProtoReader.NoteObject(value, source); }
                        value.DisabledVote = source.ReadBoolean();
                        break;
                    case 10100:
                        if (value is null) { value = new global::GameModel.PlayerData(); ProtoReader.NoteObject(value, source); }
                        value.CastedVote = source.ReadBoolean();
                        break;
                    default:
                        if (value is null) { value = new global::GameModel.PlayerData(); ProtoReader.NoteObject(value, source); }
                        source.SkipField();
                        break;
                }
            if (value is null) { value = new global::GameModel.PlayerData(); ProtoReader.NoteObject(value, source); }
            return value;
        }
        /// <summary>
        /// Writes a Point's coordinates as fields 100 and 200, each omitted when zero. (0, 0)
        /// therefore produces an empty sub-message, and (4, 0) writes only field 100 = 4.
        /// </summary>
        static void Write(global::GameModel.Point value, ProtoBuf.ProtoWriter dest)
        {
            int field_X = value.X;
            if (field_X != default(int))
            {
                ProtoWriter.WriteFieldHeader(100, WireType.Variant, dest);
                ProtoWriter.WriteInt32(field_X, dest);
            }
            int field_Y = value.Y;
            if (field_Y != default(int))
            {
                ProtoWriter.WriteFieldHeader(200, WireType.Variant, dest);
                ProtoWriter.WriteInt32(field_Y, dest);
            }
        }
        /// <summary>
        /// Reads the coordinates into value and returns it. Absent fields leave the incoming
        /// coordinates unchanged, which is how BlockData's reader preserves the existing values of
        /// A and B.
        /// </summary>
        static global::GameModel.Point Read(global::GameModel.Point value, ProtoReader source)
        {
            int field;
            while ((field = source.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 100: value.X = source.ReadInt32(); break;
                    case 200: value.Y = source.ReadInt32(); break;
                    default: source.SkipField(); break;
                }
            return value;
        }
        /// <summary>
        /// Writes a ScoreRow. Date is always written, even when it holds DateTime's default.
        /// GameVersionCode, GameId and the long Score are omitted when zero. The version code uses
        /// field 1, and the remaining members use 100, 200 and 300.
        /// </summary>
        static void Write(global::GameModel.ScoreRow value, ProtoBuf.ProtoWriter dest)
        {
            if (value.GetType() != typeof(global::GameModel.ScoreRow)) TypeModel.ThrowUnexpectedSubtype(typeof(global::GameModel.ScoreRow), value.GetType());
            int field_GameVersionCode = value.GameVersionCode;
            if (field_GameVersionCode != default(int))
            {
                ProtoWriter.WriteFieldHeader(1, WireType.Variant, dest);
                ProtoWriter.WriteInt32(field_GameVersionCode, dest);
            }
            int field_GameId = value.GameId;
            if (field_GameId != default(int))
            {
                ProtoWriter.WriteFieldHeader(100, WireType.Variant, dest);
                ProtoWriter.WriteInt32(field_GameId, dest);
            }
            System.DateTime field_Date = value.Date;
            // The header declares a length-delimited field, and BclHelpers.WriteDateTime then
            // writes the date into it as a nested message.
            ProtoWriter.WriteFieldHeader(200, WireType.String, dest);
            BclHelpers.WriteDateTime(field_Date, dest);
            long field_Score = value.Score;
            if (field_Score != default(long))
            {
                ProtoWriter.WriteFieldHeader(300, WireType.Variant, dest);
                ProtoWriter.WriteInt64(field_Score, dest);
            }
        }
        /// <summary>
        /// Reads ScoreRow with lazy creation. Date is decoded by BclHelpers.ReadDateTime from the
        /// field 200 sub-message, and Score is read as a 64-bit integer.
        /// </summary>
        static global::GameModel.ScoreRow Read(global::GameModel.ScoreRow value, ProtoReader source)
        {
            int field;
            while ((field = source.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 1:
                        if (value is null) { value = new global::GameModel.ScoreRow(); ProtoReader.NoteObject(value, source); }
                        value.GameVersionCode = source.ReadInt32();
                        break;
                    case 100:
                        if (value is null) { value = new global::GameModel.ScoreRow(); ProtoReader.NoteObject(value, source); }
                        value.GameId = source.ReadInt32();
                        break;
                    case 200:
                        if (value is null) { value = new global::GameModel.ScoreRow(); ProtoReader.NoteObject(value, source); }
                        value.Date = BclHelpers.ReadDateTime(source);
                        break;
                    case 300:
                        if (value is null) { value = new global::GameModel.ScoreRow(); ProtoReader.NoteObject(value, source); }
                        value.Score = source.ReadInt64();
                        break;
                    default:
                        if (value is null) { value = new global::GameModel.ScoreRow(); ProtoReader.NoteObject(value, source); }
                        source.SkipField();
                        break;
                }
            if (value is null) { value = new global::GameModel.ScoreRow(); ProtoReader.NoteObject(value, source); }
            return value;
        }
        /// <summary>
        /// Writes UserModel. VersionCode goes into field 100. Each UserName in UserNames is its own
        /// field 200 message. SelectedDatabase is a single field 300 message. Code1, Code2, Code3
        /// and InterstitialRotation go into fields 2000 to 2003. Every int is skipped when zero.
        /// </summary>
        static void Write(global::GameModel.UserModel value, ProtoBuf.ProtoWriter dest)
        {
            if (value.GetType() != typeof(global::GameModel.UserModel)) TypeModel.ThrowUnexpectedSubtype(typeof(global::GameModel.UserModel), value.GetType());
            int field_VersionCode = value.VersionCode;
            if (field_VersionCode != default(int))
            {
                ProtoWriter.WriteFieldHeader(100, WireType.Variant, dest);
                ProtoWriter.WriteInt32(field_VersionCode, dest);
            }
            SubItemToken token;
            List<global::GameModel.UserName> field_UserNames = value.UserNames;
            if (field_UserNames is not null)
            {
                List<global::GameModel.UserName>.Enumerator enumerator = field_UserNames.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var tmp = enumerator.Current;
                    ProtoWriter.WriteFieldHeader(200, WireType.String, dest);
                    token = ProtoWriter.StartSubItem(tmp, dest);
                    Write(tmp, dest);
                    ProtoWriter.EndSubItem(token, dest);
                }
            }
            // SelectedDatabase is stored as its own message, with no reference to the UserNames
            // entries. If it was the same object as a list element when saved, that identity is
            // not recorded.
            global::GameModel.UserName field_SelectedDatabase = value.SelectedDatabase;
            if (field_SelectedDatabase is not null)
            {
                ProtoWriter.WriteFieldHeader(300, WireType.String, dest);
                token = ProtoWriter.StartSubItem(field_SelectedDatabase, dest);
                Write(field_SelectedDatabase, dest);
                ProtoWriter.EndSubItem(token, dest);
            }
            int field_Code1 = value.Code1;
            if (field_Code1 != default(int))
            {
                ProtoWriter.WriteFieldHeader(2000, WireType.Variant, dest);
                ProtoWriter.WriteInt32(field_Code1, dest);
            }
            int field_Code2 = value.Code2;
            if (field_Code2 != default(int))
            {
                ProtoWriter.WriteFieldHeader(2001, WireType.Variant, dest);
                ProtoWriter.WriteInt32(field_Code2, dest);
            }
            int field_Code3 = value.Code3;
            if (field_Code3 != default(int))
            {
                ProtoWriter.WriteFieldHeader(2002, WireType.Variant, dest);
                ProtoWriter.WriteInt32(field_Code3, dest);
            }
            int field_InterstitialRotation = value.InterstitialRotation;
            if (field_InterstitialRotation != default(int))
            {
                ProtoWriter.WriteFieldHeader(2003, WireType.Variant, dest);
                ProtoWriter.WriteInt32(field_InterstitialRotation, dest);
            }
        }
        /// <summary>
        /// Reads UserModel. A run of field 200 messages appends UserName objects to the existing
        /// list, or to a new one. Field 300 merges into the current SelectedDatabase and then
        /// assigns the returned instance.
        /// </summary>
        static global::GameModel.UserModel Read(global::GameModel.UserModel value, ProtoReader source)
        {
            SubItemToken token;
            int field;
            while ((field = source.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 100:
                        if (value is null) { value = new global::GameModel.UserModel(); ProtoReader.NoteObject(value, source); }
                        value.VersionCode = source.ReadInt32();
                        break;
                    case 200:
                        if (value is null) { value = new global::GameModel.UserModel(); ProtoReader.NoteObject(value, source); }
                        List<global::GameModel.UserName> userNames = value.UserNames;
                        List<global::GameModel.UserName> originalUserNames = userNames;
                        if (userNames is null) userNames = new List<global::GameModel.UserName>();
                        int userNamesField = source.FieldNumber;
                        // Each element is read from null, so every element is a fresh UserName.
                        // Only the list itself is merged with existing data.
                        do { token = ProtoReader.StartSubItem(source); var userName = Read((global::GameModel.UserName)null, source); ProtoReader.EndSubItem(token, source); userNames.Add(userName); } while (source.TryReadFieldHeader(userNamesField));
                        if (!ReferenceEquals(originalUserNames, userNames)) value.UserNames = userNames;
                        break;
                    case 300:
                        if (value is null) { value = new global::GameModel.UserModel(); ProtoReader.NoteObject(value, source); }
                        global::GameModel.UserName currentSelected = value.SelectedDatabase;
                        token = ProtoReader.StartSubItem(source);
                        global::GameModel.UserName readSelected = Read(currentSelected, source);
                        ProtoReader.EndSubItem(token, source);
                        if (readSelected is not null) value.SelectedDatabase = readSelected;
                        break;
                    case 2000:
                        if (value is null) { value = new global::GameModel.UserModel(); ProtoReader.NoteObject(value, source); }
                        value.Code1 = source.ReadInt32();
                        break;
                    case 2001:
                        if (value is null) { value = new global::GameModel.UserModel(); ProtoReader.NoteObject(value, source); }
                        value.Code2 = source.ReadInt32();
                        break;
                    case 2002:
                        if (value is null) { value = new global::GameModel.UserModel(); ProtoReader.NoteObject(value, source); }
                        value.Code3 = source.ReadInt32();
                        break;
                    case 2003:
                        if (value is null) { value = new global::GameModel.UserModel(); ProtoReader.NoteObject(value, source); }
                        value.InterstitialRotation = source.ReadInt32();
                        break;
                    default:
                        if (value is null) { value = new global::GameModel.UserModel(); ProtoReader.NoteObject(value, source); }
                        source.SkipField();
                        break;
                }
            if (value is null) { value = new global::GameModel.UserModel(); ProtoReader.NoteObject(value, source); }
            return value;
        }
        /// <summary>
        /// Writes UserName's FileName as field 100 and Name as field 200, each only when it is not
        /// null.
        /// </summary>
        static void Write(global::GameModel.UserName value, ProtoBuf.ProtoWriter dest)
        {
            if (value.GetType() != typeof(global::GameModel.UserName)) TypeModel.ThrowUnexpectedSubtype(typeof(global::GameModel.UserName), value.GetType());
            string field_FileName = value.FileName;
            if (field_FileName is not null)
            {
                ProtoWriter.WriteFieldHeader(100, WireType.String, dest);
                ProtoWriter.WriteString(field_FileName, dest);
            }
            string field_Name = value.Name;
            if (field_Name is not null)
            {
                ProtoWriter.WriteFieldHeader(200, WireType.String, dest);
                ProtoWriter.WriteString(field_Name, dest);
            }
        }
        /// <summary>
        /// Reads UserName with lazy creation. As in the Database reader, ?? keeps an existing
        /// string when the reader returns null.
        /// </summary>
        static global::GameModel.UserName Read(global::GameModel.UserName value, ProtoReader source)
        {
            int field;
            while ((field = source.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 100:
                        if (value is null) { value = new global::GameModel.UserName(); ProtoReader.NoteObject(value, source); }
                        value.FileName = source.ReadString() ?? value.FileName;
                        break;
                    case 200:
                        if (value is null) { value = new global::GameModel.UserName(); ProtoReader.NoteObject(value, source); }
                        value.Name = source.ReadString() ?? value.Name;
                        break;
                    default:
                        if (value is null) { value = new global::GameModel.UserName(); ProtoReader.NoteObject(value, source); }
                        source.SkipField();
                        break;
                }
            if (value is null) { value = new global::GameModel.UserName(); ProtoReader.NoteObject(value, source); }
            return value;
        }
        /// <summary>
        /// Writes the three WorldData dictionaries as repeated entry messages: Levels under field
        /// 100, MapStars under 200 and MapInterstitials under 300. Each pair is nested through its
        /// matching KeyValuePair writer. A null dictionary writes nothing.
        /// </summary>
        static void Write(global::GameModel.WorldData value, ProtoBuf.ProtoWriter dest)
        {
            if (value.GetType() != typeof(global::GameModel.WorldData)) TypeModel.ThrowUnexpectedSubtype(typeof(global::GameModel.WorldData), value.GetType());
            SubItemToken token;
            global::System.Collections.Generic.Dictionary<int, global::GameModel.LevelData> field_Levels = value.Levels;
            if (field_Levels is not null)
            {
                global::System.Collections.Generic.Dictionary<int, global::GameModel.LevelData>.Enumerator enumerator = field_Levels.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var tmp = enumerator.Current;
                    ProtoWriter.WriteFieldHeader(100, WireType.String, dest);
                    token = ProtoWriter.StartSubItem(null, dest);
                    Write(tmp, dest);
                    ProtoWriter.EndSubItem(token, dest);
                }
            }
            global::System.Collections.Generic.Dictionary<int, int> field_MapStars = value.MapStars;
            if (field_MapStars is not null)
            {
                global::System.Collections.Generic.Dictionary<int, int>.Enumerator enumerator = field_MapStars.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var tmp = enumerator.Current;
                    ProtoWriter.WriteFieldHeader(200, WireType.String, dest);
                    token = ProtoWriter.StartSubItem(null, dest);
                    Write(tmp, dest);
                    ProtoWriter.EndSubItem(token, dest);
                }
            }
            global::System.Collections.Generic.Dictionary<int, bool> field_MapInterstitials = value.MapInterstitials;
            if (field_MapInterstitials is not null)
            {
                global::System.Collections.Generic.Dictionary<int, bool>.Enumerator enumerator = field_MapInterstitials.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var tmp = enumerator.Current;
                    ProtoWriter.WriteFieldHeader(300, WireType.String, dest);
                    token = ProtoWriter.StartSubItem(null, dest);
                    Write(tmp, dest);
                    ProtoWriter.EndSubItem(token, dest);
                }
            }
        }
        /// <summary>
        /// Reads WorldData. Each map field uses the same loop as LevelData's blocks, collecting
        /// consecutive entries, and adds them to an existing dictionary or creates one when the
        /// property is null.
        /// </summary>
        static global::GameModel.WorldData Read(global::GameModel.WorldData value, ProtoReader source)
        {
            SubItemToken token;
            int field;
            while ((field = source.ReadFieldHeader()) > 0)
                switch (field)
                {
                    case 100:
                        if (value is null) { value = new global::GameModel.WorldData(); ProtoReader.NoteObject(value, source); }
                        global::System.Collections.Generic.Dictionary<int, global::GameModel.LevelData> levels = value.Levels;
                        global::System.Collections.Generic.Dictionary<int, global::GameModel.LevelData> originalLevels = levels;
                        if (levels is null) levels = new global::System.Collections.Generic.Dictionary<int, global::GameModel.LevelData>();
                        int levelsField = source.FieldNumber;
                        // Add throws if the level key is already in the dictionary. Two entries
                        // with key 7 stop the load at the second one, and so does a key 7 that was
                        // present before the read.
                        do { token = ProtoReader.StartSubItem(source); var levelEntry = Read(default(global::System.Collections.Generic.KeyValuePair<int, global::GameModel.LevelData>), source); ProtoReader.EndSubItem(token, source); ((ICollection<global::System.Collections.Generic.KeyValuePair<int, global::GameModel.LevelData>>)levels).Add(levelEntry); } while (source.TryReadFieldHeader(levelsField));
                        if (!ReferenceEquals(originalLevels, levels)) value.Levels = levels;
                        break;
                    case 200:
                        if (value is null) { value = new global::GameModel.WorldData(); ProtoReader.NoteObject(value, source); }
                        global::System.Collections.Generic.Dictionary<int, int> mapStars = value.MapStars;
                        global::System.Collections.Generic.Dictionary<int, int> originalMapStars = mapStars;
                        if (mapStars is null) mapStars = new global::System.Collections.Generic.Dictionary<int, int>();
                        int mapStarsField = source.FieldNumber;
                        // MapStars entries follow the same rule: a key that repeats, or that
                        // already exists in the dictionary, throws on Add.
                        do { token = ProtoReader.StartSubItem(source); var starsEntry = Read(default(global::System.Collections.Generic.KeyValuePair<int, int>), source); ProtoReader.EndSubItem(token, source); ((ICollection<global::System.Collections.Generic.KeyValuePair<int, int>>)mapStars).Add(starsEntry); } while (source.TryReadFieldHeader(mapStarsField));
                        if (!ReferenceEquals(originalMapStars, mapStars)) value.MapStars = mapStars;
                        break;
                    case 300:
                        if (value is null) { value = new global::GameModel.WorldData(); ProtoReader.NoteObject(value, source); }
                        global::System.Collections.Generic.Dictionary<int, bool> mapInterstitials = value.MapInterstitials;
                        global::System.Collections.Generic.Dictionary<int, bool> originalMapInterstitials = mapInterstitials;
                        if (mapInterstitials is null) mapInterstitials = new global::System.Collections.Generic.Dictionary<int, bool>();
                        int mapInterstitialsField = source.FieldNumber;
                        // MapInterstitials entries are collected the same way, and a duplicate key
                        // throws here too.
                        do { token = ProtoReader.StartSubItem(source); var interstitialEntry = Read(default(global::System.Collections.Generic.KeyValuePair<int, bool>), source); ProtoReader.EndSubItem(token, source); ((ICollection<global::System.Collections.Generic.KeyValuePair<int, bool>>)mapInterstitials).Add(interstitialEntry); } while (source.TryReadFieldHeader(mapInterstitialsField));
                        if (!ReferenceEquals(originalMapInterstitials, mapInterstitials)) value.MapInterstitials = mapInterstitials;
                        break;
                    default:
                        if (value is null) { value = new global::GameModel.WorldData(); ProtoReader.NoteObject(value, source); }
                        source.SkipField();
                        break;
                }
            if (value is null) { value = new global::GameModel.WorldData(); ProtoReader.NoteObject(value, source); }
            return value;
        }
        /// <summary>
        /// Dispatches on the key from GetKeyImpl. Each case casts the object back to the type at
        /// that index in knownTypes and calls its Write overload. A key outside 0 to 14 matches no
        /// case and writes nothing.
        /// </summary>
        protected override void Serialize(int key, object value, ProtoBuf.ProtoWriter dest)
        {
            switch (key)
            {
                case 0: Write((global::GameModel.BlockData)value, dest); break;
                case 1: Write((global::GameModel.Database)value, dest); break;
                case 2: Write((global::GameModel.LevelData)value, dest); break;
                case 3: Write((global::GameModel.PlayerData)value, dest); break;
                case 4: Write((global::GameModel.Point)value, dest); break;
                case 5: Write((global::GameModel.ScoreRow)value, dest); break;
                case 6: Write((global::GameModel.UserModel)value, dest); break;
                case 7: Write((global::GameModel.UserName)value, dest); break;
                case 8: Write((global::GameModel.WorldData)value, dest); break;
                // Cases 4 and 9 to 14 unbox value types, so value must be a boxed instance of
                // exactly that type for the cast to succeed.
                case 9: Write((global::GameModel.BlockType)value, dest); break;
                case 10: Write((global::System.Collections.Generic.KeyValuePair<global::GameModel.TutorialType, bool>)value, dest); break;
                case 11: Write((global::System.Collections.Generic.KeyValuePair<int, global::GameModel.LevelData>)value, dest); break;
                case 12: Write((global::System.Collections.Generic.KeyValuePair<int, int>)value, dest); break;
                case 13: Write((global::System.Collections.Generic.KeyValuePair<int, bool>)value, dest); break;
                case 14: Write((global::GameModel.TutorialType)value, dest); break;
            }
        }
        /// <summary>
        /// Dispatches reads by the same key. Class types are cast directly, and a null value means
        /// the reader creates a new instance. Value types go through the ReadBoxed helpers. An
        /// unknown key returns null without reading.
        /// </summary>
        protected override object Deserialize(int key, object value, ProtoBuf.ProtoReader source)
        {
            switch (key)
            {
                case 0: return Read((global::GameModel.BlockData)value, source);
                case 1: return Read((global::GameModel.Database)value, source);
                case 2: return Read((global::GameModel.LevelData)value, source);
                case 3: return Read((global::GameModel.PlayerData)value, source);
                case 4: return ReadBoxedPoint(value, source);
                case 5: return Read((global::GameModel.ScoreRow)value, source);
                case 6: return Read((global::GameModel.UserModel)value, source);
                case 7: return Read((global::GameModel.UserName)value, source);
                case 8: return Read((global::GameModel.WorldData)value, source);
                case 9: return ReadBoxedBlockType(value, source);
                case 10: return ReadBoxedTutorialEntry(value, source);
                case 11: return ReadBoxedLevelEntry(value, source);
                case 12: return ReadBoxedStarsEntry(value, source);
                case 13: return ReadBoxedInterstitialEntry(value, source);
                case 14: return ReadBoxedTutorialType(value, source);
                default: return null;
            }
        }
        /// <summary>
        /// Unboxes the Point to merge into, or starts from default(Point) when value is null. The
        /// updated point is returned boxed as object.
        /// </summary>
        internal static object ReadBoxedPoint(object value, ProtoBuf.ProtoReader source)
            => Read(value is null ? default(global::GameModel.Point) : (global::GameModel.Point)value, source);
        /// <summary>
        /// Applies the same unbox-or-default step for BlockType. The enum reader ignores the
        /// starting value in any case.
        /// </summary>
        internal static object ReadBoxedBlockType(object value, ProtoBuf.ProtoReader source)
            => Read(value is null ? default(global::GameModel.BlockType) : (global::GameModel.BlockType)value, source);
        /// <summary>
        /// For tutorial entries, the unboxed pair, or default, supplies the key and flag that are
        /// kept when a field is absent.
        /// </summary>
        internal static object ReadBoxedTutorialEntry(object value, ProtoBuf.ProtoReader source)
            => Read(value is null ? default(global::System.Collections.Generic.KeyValuePair<global::GameModel.TutorialType, bool>) : (global::System.Collections.Generic.KeyValuePair<global::GameModel.TutorialType, bool>)value, source);
        /// <summary>
        /// For Levels entries, a null value starts from key 0 and a null level, so field 2 builds a
        /// fresh LevelData.
        /// </summary>
        internal static object ReadBoxedLevelEntry(object value, ProtoBuf.ProtoReader source)
            => Read(value is null ? default(global::System.Collections.Generic.KeyValuePair<int, global::GameModel.LevelData>) : (global::System.Collections.Generic.KeyValuePair<int, global::GameModel.LevelData>)value, source);
        /// <summary>
        /// For MapStars entries, a null value starts from the pair (0, 0).
        /// </summary>
        internal static object ReadBoxedStarsEntry(object value, ProtoBuf.ProtoReader source)
            => Read(value is null ? default(global::System.Collections.Generic.KeyValuePair<int, int>) : (global::System.Collections.Generic.KeyValuePair<int, int>)value, source);
        /// <summary>
        /// For MapInterstitials entries, a null value starts from key 0 and a false flag.
        /// </summary>
        internal static object ReadBoxedInterstitialEntry(object value, ProtoBuf.ProtoReader source)
            => Read(value is null ? default(global::System.Collections.Generic.KeyValuePair<int, bool>) : (global::System.Collections.Generic.KeyValuePair<int, bool>)value, source);
        /// <summary>
        /// For a standalone TutorialType, the unboxed or default value is passed through but
        /// ignored by the reader, which reads the raw number directly.
        /// </summary>
        internal static object ReadBoxedTutorialType(object value, ProtoBuf.ProtoReader source)
            => Read(value is null ? default(global::GameModel.TutorialType) : (global::GameModel.TutorialType)value, source);
    }

}

#pragma warning restore 1591, 0612, 3021, 8981
