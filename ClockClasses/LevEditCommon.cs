/*
 * Declares attributes that carry no data, so their presence on a class or property is all they
 * convey; LevEditClass applies to classes and the rest to properties, each named for a kind of
 * value. ObjClasses holds an enum of two object kinds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

// Attributes

[AttributeUsage( AttributeTargets.Class )]
public class LevEditClass : Attribute {
    public LevEditClass() { }
}

[AttributeUsage( AttributeTargets.Property )]
public class LevEditFloat : Attribute {
    public LevEditFloat() { }
}

[AttributeUsage( AttributeTargets.Property )]
public class LevEditInt : Attribute {
    public LevEditInt() { }
}

[AttributeUsage( AttributeTargets.Property )]
public class LevEditBool : Attribute {
    public LevEditBool() { }
}

[AttributeUsage( AttributeTargets.Property )]
public class LevEditString : Attribute {
    public LevEditString() { }
}

[AttributeUsage( AttributeTargets.Property )]
public class LevEditGameObjLink : Attribute {
    public LevEditGameObjLink() { }
}

#region Generated

public class ObjClasses {

    /// <summary>
    /// Values follow declaration order, GameObj 0 and Hero 1; inserting a name before the end
    /// renumbers those after it.
    /// </summary>
    public enum Enum {
        GameObj,
        Hero,
    }

}

#endregion
