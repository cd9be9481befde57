/*
 * Wraps one value as its raw text plus a type tag, and converts between that text and .NET values.
 * ArmaGenericType guesses the tag from the shape of the text (brackets, braces, double quotes,
 * true or false, a number), or takes it from the constructor used. Its Parse methods strip the
 * delimiters or parse the text. ArmaArray keeps a whole bracketed list as one text; its
 * constructors join .NET arrays into that text, and its Parse methods split it back, by commas or
 * by bracket depth, into values or nested ArmaArray objects. GetArrayArmaType splits the list and
 * compares each item's guessed tag to name the kind of its elements.
 */
using System;
using System.Linq;
using System.Globalization;

namespace ArmaLibToNet
{
    public class ArmaGenericType
    {
        public enum ArmaType { String, Number, Array, Code, Boolean, Object };
        /// <summary>
        /// The value in the text form that is sent over or read from the pipe, e.g. [1, 2], "abc"
        /// with its quotes, or true; GetData and ToString return it unchanged.
        /// </summary>
        private string Raw;
        /// <summary>
        /// Left at String, the enum's first member, when no constructor sets it, as for a null or
        /// empty text given to the text constructor; ArmaArray(ArmaGenericType[]) reads it to
        /// choose quoting.
        /// </summary>
        public ArmaType TypeThis;
        /// <summary>
        /// True only when Raw equals one of the two fixed texts exactly; any difference in case or
        /// spacing gives false.
        /// </summary>
        public bool IsNil
        {
            get {
                if (Raw == "scalar bool array string 0xe0ffffef" || Raw == "scalar bool array string nothing 0xe0ffffff")
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Tests the shapes in a fixed order and stores the result in TypeThis as well as returning
        /// it: brackets, then braces, then double quotes at both ends, then true or false in any
        /// case, then a number, else Object. The order makes ["a"] an Array, not a String. Raw must
        /// not be empty, as the first test takes its first character.
        /// </summary>
        public ArmaType GetArmaType()
        {
            if (Raw.Substring(0, 1) == "[" && Raw.ToCharArray()[Raw.Length - 1] == ']')
            {
                TypeThis = ArmaType.Array;
                return ArmaType.Array;
            }
            else if (Raw.Substring(0, 1) == "{" && Raw.ToCharArray()[Raw.Length - 1] == '}')
            {
                TypeThis = ArmaType.Code;
                return ArmaType.Code;
            }
            else if (Raw.ToCharArray()[0] == '\"' && Raw.ToCharArray()[Raw.Length - 1] == '\"')
            {
                TypeThis = ArmaType.String;
                return ArmaType.String;
            }
            else if (Raw.ToLower() == "true" || Raw.ToLower() == "false")
            {
                TypeThis = ArmaType.Boolean;
                return ArmaType.Boolean;
            }
            else
            {
                Double n;
                // Only the copy given to TryParse has its dots turned into commas and is read with
                // the current culture; Raw keeps its dots, which ParseNumber reads with the
                // invariant culture.
                if (Double.TryParse(Raw.Replace('.', ','), out n))
                {
                    TypeThis = ArmaType.Number;
                    return ArmaType.Number;
                }
                else
                {
                    TypeThis = ArmaType.Object;
                    return ArmaType.Object;
                }
            }
        }

        #region Constructors
        /// <summary>
        /// Keeps the text exactly as given, with no trimming or unquoting, so quotes or braces stay
        /// in Raw until ParseString or ParseCode strips them.
        /// </summary>
        public ArmaGenericType(string Data)
        {
            Raw = Data;
            // The type is worked out from the text, e.g. "5" is a Number, so an ArmaArray built
            // from this value does not quote it; an empty text keeps the default.
            if (!string.IsNullOrEmpty(Data))
                GetArmaType();
        }

        /// <summary>
        /// Copies the array's text and sets the tag to Array whatever that text's shape.
        /// </summary>
        public ArmaGenericType(ArmaArray Data)
        {
            Raw = Data.GetData();
            TypeThis = ArmaType.Array;
        }

        public ArmaGenericType(bool Data)
        {
            if (Data)
                Raw = "true";
            else
                Raw = "false";

            TypeThis = ArmaType.Boolean;
        }

        public ArmaGenericType(double Data)
        {
            Raw = Data.ToString(CultureInfo.InvariantCulture.NumberFormat);
            TypeThis = ArmaType.Number;
        }

        /// <summary>
        /// Data must fit the requested tag: Array needs a System.Array and Boolean a bool, or the
        /// casts throw InvalidCastException. The String and Code cases add no quotes or braces;
        /// ArmaArray(ArmaGenericType[]) adds them later when they are missing.
        /// </summary>
        public ArmaGenericType(object Data, ArmaType Type)
        {
            switch (Type)
            {
                case ArmaType.Array:
                    System.Array a = (System.Array)Data;
                    string myStr = "[";
                    // Items are written as ArmaArray writes them, e.g. [1.5, 2].
                    for (int i = 0; i < a.Length; i++)
                        myStr += (i > 0 ? ", " : "") + Convert.ToString(a.GetValue(i), CultureInfo.InvariantCulture);
                    Raw = myStr + "]";
                    TypeThis = ArmaType.Array;
                    break;
                case ArmaType.Boolean:
                    bool b = (bool)Data;
                    if (b)
                        Raw = "true";
                    else
                        Raw = "false";
                    TypeThis = ArmaType.Boolean;
                    break;
                case ArmaType.Code:
                    Raw = Data.ToString();
                    TypeThis = ArmaType.Code;
                    break;
                case ArmaType.Number:
                    // Invariant culture writes a dot as the decimal mark, as the double constructor
                    // does.
                    Raw = Convert.ToString(Data, CultureInfo.InvariantCulture);
                    TypeThis = ArmaType.Number;
                    break;
                case ArmaType.String:
                    Raw = Data.ToString();
                    TypeThis = ArmaType.String;
                    break;
                case ArmaType.Object:
                    Raw = Data.ToString();
                    TypeThis = ArmaType.Object;
                    break;
            }
        }
        #endregion

        #region Public Methods

        public string GetData()
        {
            return Raw;
        }

        public override string ToString()
        {
            return Raw;
        }

        /// <summary>
        /// Reads Raw with the invariant format, so the text 2.5 gives 2.5 on any machine; a quoted
        /// or non-numeric text is wrapped in ArmaLibException, with the parse error as its inner
        /// exception.
        /// </summary>
        public Double ParseNumber()
        {
            try
            {
                return Double.Parse(Raw, CultureInfo.InvariantCulture.NumberFormat);
            }
            catch (Exception e)
            {
                throw new ArmaLibException("Error while parsing number. Check inner exception.", e);
            }
        }

        /// <summary>
        /// Removes one double quote from each end only when both ends have one, e.g. "abc" with its
        /// quotes gives abc; any other text is returned unchanged, and an empty Raw throws from
        /// Substring.
        /// </summary>
        public string ParseString()
        {
            try
            {
                if (Raw.Substring(0, 1).ToCharArray()[0] == '\"' && Raw.Substring(Raw.Length - 1, 1).ToCharArray()[0] == '\"')
                    return Raw.Substring(1, Raw.Length - 2);
                else
                    return Raw;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Wraps Raw without checking its shape, so a value of any tag gives an ArmaArray; errors
        /// appear only when that array's Parse methods run.
        /// </summary>
        public ArmaArray ParseArray()
        {
            try
            {
                return new ArmaArray(Raw);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static ArmaArray ParseArray(string Data)
        {
            try
            {
                return new ArmaArray(Data);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public string ParseCode()
        {
            try
            {
                if (Raw.Substring(0, 1).ToCharArray()[0] == '{' && Raw.Substring(Raw.Length - 1, 1).ToCharArray()[0] == '}')
                    return Raw.Substring(1, Raw.Length - 2);
                else
                    return Raw;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Any text other than true or false, in any case, throws an Exception with the message
        /// below, which the catch passes on.
        /// </summary>
        public bool ParseBoolean()
        {
            try
            {
                bool val;
                if (!bool.TryParse(Raw.ToLower(), out val))
                {
                    throw new Exception("Value is not a boolean");
                }
                else
                {
                    return val;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion
    }

    public class ArmaArray
    {
        public enum ArmaArrayType { Strings, Numbers, Arrays, Codes, Booleans, Objects, Mixed };
        private string Raw;

        /// <summary>
        /// Splits the items with ParseMixedArray, guesses each item's tag and compares it to the
        /// first item's; any difference gives Mixed, otherwise the shared tag maps to the plural
        /// kind. E.g. [1, 2] gives Numbers and [1, "a"] gives Mixed. For [] there are no items, so
        /// FirstType keeps its start value Array and the result is Arrays.
        /// </summary>
        public ArmaArrayType GetArrayArmaType()
        {
            ArmaGenericType.ArmaType FirstType = ArmaGenericType.ArmaType.Array;
            bool first = true;
            bool isMixed = false;

            ArmaGenericType[] ArrayObjects = ParseMixedArray();
            foreach (ArmaGenericType Type in ArrayObjects)
            {
                if (!first)
                {
                    if (FirstType != Type.GetArmaType())
                        isMixed = true;
                }
                else
                {
                    first = false;
                    FirstType = Type.GetArmaType();
                }
            }

            if (isMixed)
                return ArmaArrayType.Mixed;
            else
            {
                switch (FirstType)
                {
                    case ArmaGenericType.ArmaType.Array:
                        return ArmaArrayType.Arrays;
                    case ArmaGenericType.ArmaType.Boolean:
                        return ArmaArrayType.Booleans;
                    case ArmaGenericType.ArmaType.Code:
                        return ArmaArrayType.Codes;
                    case ArmaGenericType.ArmaType.Number:
                        return ArmaArrayType.Numbers;
                    case ArmaGenericType.ArmaType.String:
                        return ArmaArrayType.Strings;
                    default:
                        return ArmaArrayType.Objects;
                }
            }
        }

        public ArmaGenericType ToGeneric()
        {
            return new ArmaGenericType(Raw);
        }

        /// <summary>
        /// Replaces the guessed tag with the given one; Raw is unchanged.
        /// </summary>
        public ArmaGenericType ToGeneric(ArmaGenericType.ArmaType Type)
        {
            ArmaGenericType g = new ArmaGenericType(Raw);
            g.TypeThis = Type;
            return g;
        }

        #region Constructors
        public string GetData()
        {
            return Raw;
        }

        public override string ToString()
        {
            return Raw;
        }

        /// <summary>
        /// Takes the text as is; nothing checks it here, and every Parse method later drops its
        /// first and last character as the brackets.
        /// </summary>
        public ArmaArray(string RawData)
        {
            Raw = RawData;
        }

        public ArmaArray(bool[] Booleans)
        {
            string myStr = "[";
            foreach (bool b in Booleans)
            {
                if (b)
                    myStr = myStr + "true, ";
                else
                    myStr = myStr + "false, ";
            }
            // Removes the trailing ", ": [true, false] gives "[true, false]". An empty input
            // leaves only "[", which is kept, and gives "[]".
            Raw = myStr.Substring(0, Math.Max(myStr.Length - 2, 1)) + "]";
        }

        /// <summary>
        /// Wraps each item in double quotes, e.g. the items a and b give ["a", "b"]; the text
        /// between the quotes is copied as it is.
        /// </summary>
        public ArmaArray(string[] Strings)
        {
            string myStr = "[";
            foreach (string b in Strings)
            {
                myStr = myStr + '\"' + b + "\", ";
            }
            Raw = myStr.Substring(0, Math.Max(myStr.Length - 2, 1)) + "]";
        }

        /// <summary>
        /// Joins each nested array's text, e.g. [1] and [2, 3] give [[1], [2, 3]], which
        /// ParseArrayOfArrays splits back by bracket depth.
        /// </summary>
        public ArmaArray(ArmaArray[] Arrays)
        {
            string myStr = "[";
            foreach (ArmaArray a in Arrays)
            {
                myStr = myStr + a.GetData() + ", ";
            }
            Raw = myStr.Substring(0, Math.Max(myStr.Length - 2, 1)) + "]";
        }

        /// <summary>
        /// The invariant format keeps a dot as the decimal mark, so commas in the text only
        /// separate items, e.g. 1.5 and 2 give [1.5, 2].
        /// </summary>
        public ArmaArray(double[] Numbers)
        {
            string myStr = "[";
            foreach (Double n in Numbers)
            {
                myStr = myStr + n.ToString(CultureInfo.InvariantCulture.NumberFormat) + ", ";
            }
            Raw = myStr.Substring(0, Math.Max(myStr.Length - 2, 1)) + "]";
        }

        /// <summary>
        /// Quotes each String item and braces each Code item unless both ends already have them;
        /// other tags are copied as they are. E.g. a String abc, a Number 5 and a Code {x} give
        /// ["abc", 5, {x}]. String and Code items must have non-empty text, as the test reads their
        /// first character.
        /// </summary>
        public ArmaArray(ArmaGenericType[] Data)
        {
            Raw = "[";
            foreach (ArmaGenericType g in Data)
            {
                switch (g.TypeThis)
                {
                    case ArmaGenericType.ArmaType.String:
                        // Both ends are tested: the text "abc with only its opening quote gets a
                        // new pair around it and becomes ""abc".
                        if (g.GetData().ToCharArray()[0] != '\"' || g.GetData().ToCharArray()[g.GetData().Length - 1] != '\"')
                        {
                            Raw += '\"';
                            Raw += g.GetData();
                            Raw += '\"';
                        }
                        else
                            Raw += g.GetData();
                        break;
                    case ArmaGenericType.ArmaType.Code:
                        if (g.GetData().ToCharArray()[0] != '{' || g.GetData().ToCharArray()[g.GetData().Length - 1] != '}')
                        {
                            Raw += '{';
                            Raw += g.GetData();
                            Raw += '}';
                        }
                        else
                            Raw += g.GetData();
                        break;
                    default:
                        Raw += g.GetData();
                        break;
                }
                Raw += ", ";
            }
            Raw = Raw.Substring(0, Math.Max(Raw.Length - 2, 1)) + "]";
        }
        #endregion

        /// <summary>
        /// The text must be a flat list of numbers, as the outer brackets are dropped and the rest
        /// is split on every comma; Double.Parse accepts the space before each item. E.g. [1.5, 2]
        /// gives 1.5 and 2, [] gives an empty array, and a non-numeric item throws FormatException.
        /// </summary>
        public double[] ParseNumberArray()
        {
            try
            {
                string s = Raw.Substring(1, Raw.Length - 2);
                string[] arr = s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                double[] darr = new double[arr.Count()];
                for (int i = 0; i < arr.Count(); i++)
                {
                    darr[i] = Double.Parse(arr[i], CultureInfo.InvariantCulture.NumberFormat);
                }

                return darr;
            }
            catch (FormatException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Splits like ParseNumberArray; bool.TryParse accepts the space after each comma and any
        /// case, and any other item throws an ArgumentException whose ParamName is the item text.
        /// </summary>
        public bool[] ParseBooleanArray()
        {
            string s = Raw.Substring(1, Raw.Length - 2);
            string[] arr = s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            bool[] darr = new bool[arr.Count()];
            for (int i = 0; i < arr.Count(); i++)            
            {
                if (!bool.TryParse(arr[i].ToLower(), out darr[i]))
                {
                    ArgumentException nex = new ArgumentException("Error while parsing array. Value \"" + arr[i] + "\" is not a boolean.", arr[i]);
                    nex.Source = "ArmaLibToNet.ArmaArray.ParseBooleanArray()";
                    throw nex;
                }
            }

            return darr;
        }

        /// <summary>
        /// Items must not contain commas, as the split is on every comma; each trimmed item then
        /// loses its first and last character, e.g. ["a", "b"] gives a and b.
        /// </summary>
        public string[] ParseStringArray()
        {
            string s = Raw.Substring(1, Raw.Length - 2).Trim();
            string[] arr = s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < arr.Count(); i++)
            {
                // Each item is trimmed, since items after the first start with the space after
                // the comma.
                arr[i] = arr[i].Trim();
                if (arr[i].Substring(0, 1) != "\"" && arr[i].Substring(arr[i].Length - 2, 1) != "\"")
                    throw new Exception(string.Format("This is not a string: {0}", arr[i]));
                else
                    arr[i] = arr[i].Substring(1, (arr[i].Length - 2));
            }

            return arr;
        }

        public string[] ParseCodeArray()
        {
            string s = Raw.Substring(1, Raw.Length - 2);
            return s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Walks the inner text keeping a bracket depth and splits only on commas at depth 0, e.g.
        /// [[1, 2], [3]] gives [1, 2] and [3]. Text with no [ inside throws instead of returning an
        /// empty result.
        /// </summary>
        public ArmaArray[] ParseArrayOfArrays()
        {
            string s = Raw.Substring(1, Raw.Length - 2);
            if (s.IndexOf('[') >= 0)
            {
                int x;
                int open = 0;
                string currItem = "";
                char currChar;
                // One place per item: there is one more item than top-level commas at the most.
                string[] arrayArrays = new string[s.Count(c => c == ',') + 1];
                int currArray = 0;
                for (x = 0; x < s.Length; x++)
                {
                    currChar = s.ToCharArray()[x];

                    if (currChar == '[')
                        open++;

                    if (currChar == ']')
                        open--;

                    // Brackets are counted before the comma test, so the comma after a ] that
                    // closes a nested array is already at depth 0 and ends the item.
                    if (currChar == ',' && open == 0)
                    {
                        arrayArrays[currArray] = currItem.Trim();
                        currItem = "";
                        currArray++;
                    }
                    else
                    {
                        currItem += currChar;
                    }
                }

                // The last item has no comma after it and is stored here; currArray then counts
                // the items found, which can be fewer than the slots reserved.
                arrayArrays[currArray] = currItem.Trim();
                currArray++;

                ArmaArray[] arrays = new ArmaArray[currArray];
                for (x = 0; x < currArray; x++)
                {
                    arrays[x] = new ArmaArray(arrayArrays[x].Trim());
                }

                return arrays;
            }
            else
                throw new Exception("This array doesnt contain any arrays");
        }

        /// <summary>
        /// Plain comma split with every item tagged Object whatever its text; items keep the space
        /// after each comma, e.g. [a, b] gives a and " b".
        /// </summary>
        public ArmaGenericType[] ParseObjectArray()
        {
            string s = Raw.Substring(1, Raw.Length - 2);
            string[] arr = s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            ArmaGenericType[] gar = new ArmaGenericType[arr.Count()];
            for (int i = 0; i < arr.Count(); i++)
            {
                gar[i] = new ArmaGenericType(arr[i]);
                gar[i].TypeThis = ArmaGenericType.ArmaType.Object;
            }

            return gar;
        }

        /// <summary>
        /// Items are trimmed and each tag is guessed by the text constructor, e.g. [1, "a", [2, 3]]
        /// gives a Number 1, a String that keeps its quotes, and an Array [2, 3].
        /// </summary>
        public ArmaGenericType[] ParseMixedArray()
        {
            string s = Raw.Substring(1, Raw.Length - 2);
            // Same bracket-depth split as ParseArrayOfArrays; without nested arrays a plain comma
            // split is used.
            if (s.IndexOf('[') >= 0)
            {
                int x;
                int open = 0;
                string currItem = "";
                char currChar;
                string[] arrayArrays = new string[s.Count(c => c == ',') + 1];
                int currArray = 0;
                for (x = 0; x < s.Length; x++)
                {
                    currChar = s.ToCharArray()[x];

                    if (currChar == '[')
                        open++;

                    if (currChar == ']')
                        open--;

                    if (currChar == ',' && open == 0)
                    {
                        arrayArrays[currArray] = currItem.Trim();
                        currItem = "";
                        currArray++;
                    }
                    else
                    {
                        currItem += currChar;
                    }
                }

                arrayArrays[currArray] = currItem.Trim();
                currArray++;

                ArmaGenericType[] genericArrays = new ArmaGenericType[currArray];
                for (x = 0; x < currArray; x++)
                {
                    genericArrays[x] = new ArmaGenericType(arrayArrays[x].Trim());
                }

                return genericArrays;
            }
            else
            {
                // Empty items are dropped, so "[]" has no items, as in every parse of this class.
                string[] arrayArrays = s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                ArmaGenericType[] genericArrays = new ArmaGenericType[arrayArrays.Count()];
                for (int i = 0; i < arrayArrays.Count(); i++)
                {
                    genericArrays[i] = new ArmaGenericType(arrayArrays[i].Trim());
                }

                return genericArrays;
            }
        }
    }
}
