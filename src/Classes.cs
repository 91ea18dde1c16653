/*
 * Defines the records exchanged with a server and used to build a family tree: a Request enum of
 * numeric codes, a Result holding a request code, a status and payload lists, and User, Tree, Node
 * and Gallery records. The records are filled from JSONObject rows through their constructors or
 * setIn. Node and Gallery turn themselves back into a JSONObject by serializing with Newtonsoft
 * and reparsing the text. They also keep the row they were read from, so their copy constructors
 * can hand that row on to a new entry.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;


public class Classes
{
    /// <summary>
    /// Each member has an explicit code, so the declared order does not follow the numeric order,
    /// and changing a number changes the value stored or compared for that request.
    /// </summary>
    public enum Request
    {
        Confirm = 2,

        set_score = 16,
        auth = 14,
        save_visit_cart = 11,
        get_adver = 10,
        get_shop_info = 9,
        SendRequest = 39,
        Buy = 18,
        UpdateProfile = 17,
        Challs = 19, SpotSave = 20, ChallSave = 21,
        SaveMoney = 22, AddValue = 23, BuyCart = 24, SetChat = 25, Apps = 26,
        CheckApp = 27,
        Experts = 28, Contents = 29, Chats = 30,
        SendChat = 31, SendTicket = 32, SaveChanges = 33, Buildings = 34,
        Select = 35, Carts = 36,
        SelectChild = 37, Spots = 38,
        SendSms = 40,
        Update = 41
    }

    [Serializable]
    public class Result
    {
        public Request id = Request.auth;
        public Error result;
        public List<object> obj = new List<object>();
        public List<object> info = new List<object>();
        internal string message;

        /// <summary>
        /// Copies id, obj and result from res, while info and message keep their current values;
        /// obj then refers to the same list as res.obj, so later changes to either list show in
        /// both.
        /// </summary>
        public void Get(Result res)
        {
            id = res.id;
            obj = res.obj;
            result = res.result;
        }

        public enum Error
        {
            None,
            Succsess,
            Succsess_Two,
            ERROR_Empty,
            ERROR_Failed,
            ERROR_InCurrect,
            ERROR_WebService,
            ERROR_LocalDataBase,
            ERROR_Result,
            ERROR_UnKnowenResult,
            NotSelected,
            UN_STABLE,
            ERROR_Time,
            ERROR_Connection,
        }
        /// <summary>
        /// Copies the same three fields as Get, with the same sharing of the obj list.
        /// </summary>
        public void SetWithParams(Classes.Result R)
        {
            id = R.id;
            result = R.result;
            obj = R.obj;
        }
    }

    [Serializable]
    public class User
    {
        public int Id;
        public string Phone = "";
        public string Pass = "";
        public string Date = "";
        public string SupportNumber { get; internal set; }
        public string Key = "";
        public string Pm = "";
        public int Active = 1;
        public int Roll = -1;
        private JSONObject jSONObject;

        public User() { }
        /// <summary>
        /// Reads only Id, Phone, Pass, Date and Active, so Key, Pm, Roll and SupportNumber keep
        /// their defaults.
        /// </summary>
        public User(JSONObject ob)
        {
            Id = ob.GetInt("Id");
            Phone = ob.GetString("Phone");
            Pass = ob.GetString("Pass");
            Date = ob.GetString("Date");
            Active = ob.GetInt("Active");
        }
    }

    [Serializable]
    public class Tree
    {
        public int Id;
        public int CreatorId;
        public string Family = "";
        public string Description = "";
        public string Logo = "";
        public string Date = "";
        public string Meta = "";
        public int Options;
        public bool Open;
        public int Active = 1;
        public List<Node> nodes = new List<Node>();
        public List<Gallery> galleres = new List<Gallery>();
        public List<User> editors = new List<User>();

        public Tree() { }
        public Tree(JSONObject ob)
        {
            Id = ob.GetInt("Id");
            CreatorId = ob.GetInt("CreatorId");
            Options = ob.GetInt("Options");
            // Prefers MainFamily when it is non-empty and falls back to Family otherwise; the
            // nodes, galleres and editors lists start empty.
            if (ob.GetString("MainFamily").Length > 0)
            {
                Family = ob.GetString("MainFamily");
            }
            else
            {
                Family = ob.GetString("Family");
            }
            // Removes every backslash and then trims, so an escaped value such as a\/b.png becomes
            // a/b.png.
            Logo = ob.GetString("Image").Replace("\\", "").Trim();
            Description = ob.GetString("Description");
        }
    }

    [Serializable]
    public class Node
    {
        public int Id;
        public int UserId;
        public string Image = "";
        public string Name = "";
        public string Family = "";
        public string Phone = "";
        public string Description = "";
        public string Key = "";
        public int NodeActive = 1;
        public int Roll = -1;
        public int isMain;
        public int ParentId;
        public int PartnerId;
        public int TreeId;
        public int Gender;
        public int Death;
        public float X;
        public float Y;
        /// <summary>
        /// Scene links for this entry; as internal fields they are left out of getJson, because
        /// Newtonsoft writes only public members by default.
        /// </summary>
        internal NodeManager place;
        internal NodeManager parent;
        internal NodeManager partner;

        [NonSerialized]
        internal List<Node> nodes = new List<Node>();
        public JSONObject nodeSave;

        internal bool block;

        public Node() { }
        public Node(JSONObject ob)
        {
            setIn(ob);
        }

        /// <summary>
        /// Builds a new child of clone: ParentId points at clone.Id, the position is (0, -2), and
        /// clone's saved row is shared rather than copied; every other field keeps its default,
        /// including Id 0.
        /// </summary>
        public Node(Node clone, string v)
        {
            ParentId = clone.Id;
            Y = -2;
            X = 0;
            nodeSave = clone.nodeSave;
        }

        internal void setIn(JSONObject ob)
        {
            Id = ob.GetInt("Id");
            UserId = ob.GetInt("UserId");
            Name = ob.GetString("Name");
            Phone = ob.GetString("Phone");
            Key = ob.GetString("Key");
            Family = ob.GetString("Family");
            Image = ob.GetString("Image").Replace("\\", "").Trim();
            Description = ob.GetString("Description");
            ParentId = ob.GetInt("ParentId");
            PartnerId = ob.GetInt("PartnerId");
            Gender = ob.GetInt("Gender");
            Death = ob.GetInt("Death");
            X = ob.GetFloat("X");
            Y = ob.GetFloat("Y");
            isMain = ob.GetInt("isMain");
            // Roll is read from the row only for entries linked to a user; UserId 0 forces Roll to
            // -1 whatever the row holds.
            if (UserId == 0)
            {
                Roll = -1;
            }
            else
            {
                Roll = ob.GetInt("Roll");
            }
            // Entries whose Name equals either of these two fixed strings are marked block.
            if (Name.Equals("جد بزرگ") || Name.Equals("اسم تو"))
            {
                block = true;
            }
            nodeSave = ob;

        }
        /// <summary>
        /// Serializes the public members with Newtonsoft and reparses the text, so place, parent,
        /// partner and block are not included.
        /// </summary>
        public JSONObject getJson()
        {
            return new JSONObject(JsonConvert.SerializeObject(this));
        }
    }


    [Serializable]
    public class Gallery
    {
        public int Id;
        public int ParentId;
        public int TreeId;
        public string Image = "";
        public string Description = "";
        public int Active = 1;
        public float W=1;
        public JSONObject Mentions = new JSONObject();
        // getJson writes the mentions as text under "Mention", the name that setIn reads back.
        [JsonProperty("Mention")] string MentionText => Mentions.ToString();
        public List<int> mens = new List<int>();
        public float X;
        public float Y;
        internal GalleryManager place;
        internal NodeManager parent;
        public JSONObject gallerySave;

        /// <summary>
        /// Only this constructor starts Mentions as an empty JSON array; the others keep the field
        /// initializer's JSONObject until setIn replaces it.
        /// </summary>
        public Gallery() { Mentions = new JSONObject("[]"); }
        public Gallery(JSONObject ob)
        {
            setIn(ob);
        }

        /// <summary>
        /// Unlike the Node copy constructor, ParentId is not set; only the position (0, -2) and the
        /// shared saved row carry over.
        /// </summary>
        public Gallery(Gallery clone, string v)
        {
            Y = -2;
            X = 0;
            gallerySave = clone.gallerySave;
        }

        internal void setIn(JSONObject ob)
        {
            Id = ob.GetInt("Id");
            ParentId = ob.GetInt("ParentId");
            Image = ob.GetString("Image").Replace("\\", "").Trim();
            Description = ob.GetString("Description");
            X = ob.GetFloat("X");
            Y = ob.GetFloat("Y");
            W = ob.GetFloat("W");
            // Clamps the width to at least 0.5, so a stored W of 0 or 0.3 becomes 0.5.
            if (W<0.5f) {
                W = 0.5f;
            }
            // Mention holds a JSON array as text; each element is parsed with int.Parse, which
            // throws on a non-integer element. mens is appended to and never cleared, so calling
            // setIn twice on one object repeats the ids.
            Mentions = new JSONObject(ob.GetString("Mention"));
            for (int i = 0; i < Mentions.Count; i++)
            {
                int d = int.Parse(Mentions[i].ToString());
                mens.Add(d);
            }
            gallerySave = ob;
        }
        public JSONObject getJson()
        {
            return new JSONObject(JsonConvert.SerializeObject(this));
        }
    }



}
