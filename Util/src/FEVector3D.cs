/*
 * A fixed-point 3D vector value type with Fixed components. Every operation returns a new vector,
 * except Normalize, which rescales the vector in place. Equality is approximate, component by
 * component, through Fixed.Approximately. MoveTowards, GetRotationTo and the fallback-axis check
 * all depend on this looser ==. The length-based members (normalized, AngleBetween, MoveTowards)
 * are built on sqrMagnitude and Fixed.Sqrt.
 */
using System;
using System.Text;

public struct FEVector3D {
    public Fixed x;
    public Fixed y;
    public Fixed z;
    public FEVector3D (Fixed _x, Fixed _y, Fixed _z) {
        this.x = _x;
        this.y = _y;
        this.z = _z;
    }

    /// <summary>
    /// Lifts a 2D vector into the plane z = 0.
    /// </summary>
    public FEVector3D (FEVector2D other) {
        this.x = other.x;
        this.y = other.y;
        this.z = Fixed.Zero;
    }

    public FEVector3D (FEVector3D other) {
        this.x = other.x;
        this.y = other.y;
        this.z = other.z;
    }

    public Fixed sqrMagnitude {
        get { return this.x * this.x + this.y * this.y + this.z * this.z; }
    }

    public Fixed magnitude {
        get { return this.sqrMagnitude.Sqrt (); }
    }

    /// <summary>
    /// Moves at most delta along the segment. Delta is turned into a fraction of the distance and
    /// clamped: from (0,0,0) to (4,0,0) with delta 1 gives fraction 0.25 and the point (1,0,0),
    /// while delta 10 returns exactly to. A negative delta returns from rather than moving away.
    /// </summary>
    public static FEVector3D MoveTowards (FEVector3D from, FEVector3D to, Fixed delta) {
        // Uses the approximate ==, so points that nearly coincide return to without dividing by
        // their tiny distance.
        if (to != from) {
            var d = (to - from).magnitude;
            delta /= d;

            if (delta < Fixed.Zero)
                return from;
            else if (delta > Fixed.One)
                return to;
            else
                return to * delta + from * (Fixed.One - delta);
        } else
            return to;
    }
    /// <summary>
    /// Returns a unit-length copy and leaves this vector unchanged; a zero vector stays zero.
    /// </summary>
    public FEVector3D normalized {
        get {
            var vt = new FEVector3D (this);
            vt.Normalize ();
            return vt;
        }
    }
    public void Normalize () {
        Fixed sqrMag = this.sqrMagnitude;
        // A zero vector is left as it is instead of dividing by a zero length.
        if (sqrMag.IsZero) {
            } else {
            // Multiplies by the reciprocal, so only one division is done for all three components.
            var f = (Fixed) 1 / sqrMag.Sqrt ();
            x *= f;
            y *= f;
            z *= f;
            }
        }
    public bool IsZero {
        get { return x.IsZero && y.IsZero && z.IsZero; }
    }

    /// <summary>
    /// Right-handed cross product: right.Cross(up) is (0,0,1), which equals forward.
    /// </summary>
    public FEVector3D Cross (FEVector3D rkVector) {
        return new FEVector3D (
            this.y * rkVector.z - this.z * rkVector.y,
            this.z * rkVector.x - this.x * rkVector.z,
            this.x * rkVector.y - this.y * rkVector.x);
    }

    public Fixed Dot (FEVector3D vec) {
        return this.x * vec.x + this.y * vec.y + this.z * vec.z;
    }

    /// <summary>
    /// The angle is Acos of the dot product divided by both lengths. A zero-length operand yields 0
    /// instead of dividing by zero.
    /// </summary>
    public Fixed AngleBetween (FEVector3D dest) {
        Fixed lenProduct = this.magnitude * dest.magnitude;
        if (lenProduct == Fixed.Zero)
            return (Fixed) 0;

        var f = this.Dot (dest) / lenProduct;
        // Fixed-point rounding can push the cosine slightly outside [-1, 1], which is outside the
        // domain of Acos.
        f = Fixed.Clamp (f, -Fixed.One, Fixed.One);
        return Fixed.Acos (f);

    }

    public FEQuaternion GetRotationTo (FEVector3D dest, FEVector3D fallbackAxis) {
        // lenProduct is |this|·|dest|. It plus the dot product is the w of an unnormalized half-angle
        // quaternion. For (1,0,0) to (0,1,0): w 1, axis (0,0,1), which normalizes to 90 degrees
        // about z.
        Fixed lenProduct = (this.sqrMagnitude * dest.sqrMagnitude).Sqrt ();
        Fixed w = lenProduct + Dot (dest);
        FEVector3D axis;
        // A w near zero means the vectors point in opposite directions. The cross product then
        // vanishes, so a half-turn about some axis perpendicular to this vector is used instead.
        if (w < Fixed.Epsilon * lenProduct) {
            w = Fixed.Zero;
            // A non-zero caller axis, compared with the approximate !=, wins. Otherwise a
            // perpendicular is built from whichever of x or z is larger: for (1,0,0) the axis is
            // (0,1,0).
            if (fallbackAxis != FEVector3D.zero)
                axis = fallbackAxis;
            else if (Fixed.Abs (this.x) > Fixed.Abs (this.z))
                axis = new FEVector3D (-this.y, this.x, Fixed.Zero);
            else
                axis = new FEVector3D (Fixed.Zero, -this.z, this.y);

        } else
            axis = Cross (dest);

        FEQuaternion rotation = new FEQuaternion (w, axis.x, axis.y, axis.z);
        rotation.Normalize ();
        return rotation;
    }

    /// <summary>
    /// Only a boxed FEVector3D can compare equal, and then only through the approximate operator.
    /// </summary>
    public override bool Equals (object obj) {
        if (obj is FEVector3D)
            return this == (FEVector3D) obj;

        return false;
    }

    public override int GetHashCode () => (this.x.GetHashCode () << 16) + this.z.GetHashCode ();

    public override string ToString () => new StringBuilder ().Append (this.x).Append (',').Append (this.y).Append (',').Append (this.z).ToString ();
    /// <summary>
    /// Factor is not clamped, so values outside [0, 1] extrapolate: (0,0,0) to (1,0,0) with factor
    /// 2 gives (2,0,0).
    /// </summary>
    public static FEVector3D Lerp (FEVector3D from, FEVector3D to, Fixed factor) {
        return from * ((Fixed) 1 - factor) + to * factor;
    }

    /// <summary>
    /// One and zero build a fresh value on each read. Right, up and forward are writable static
    /// fields shared by all callers.
    /// </summary>
    public static FEVector3D one => new FEVector3D ((Fixed) 1, (Fixed) 1, (Fixed) 1);

    public static FEVector3D zero => new FEVector3D ();
    public static FEVector3D right = new FEVector3D ((Fixed) 1, (Fixed) 0, (Fixed) 0);
    public static FEVector3D up = new FEVector3D ((Fixed) 0, (Fixed) 1, (Fixed) 0);
    public static FEVector3D forward = new FEVector3D ((Fixed) 0, (Fixed) 0, (Fixed) 1);
    /// <summary>
    /// Components are compared with Fixed.Approximately, not for exact equality.
    /// </summary>
    public static bool operator == (FEVector3D x, FEVector3D y) {
        return Fixed.Approximately (x.x, y.x) && Fixed.Approximately (x.y, y.y) && Fixed.Approximately (x.z, y.z);
    }

    public static bool operator != (FEVector3D x, FEVector3D y) => !(x == y);

    public static FEVector3D operator + (FEVector3D x, FEVector3D y) => new FEVector3D (x.x + y.x, x.y + y.y, x.z + y.z);

    public static FEVector3D operator - (FEVector3D x, FEVector3D y) => new FEVector3D (x.x - y.x, x.y - y.y, x.z - y.z);

    public static FEVector3D operator * (FEVector3D v, Fixed s) => new FEVector3D (v.x * s, v.y * s, v.z * s);

    public static FEVector3D operator * (Fixed s, FEVector3D v) => new FEVector3D (v.x * s, v.y * s, v.z * s);

    public static FEVector3D operator / (FEVector3D v, Fixed s) => new FEVector3D (v.x / s, v.y / s, v.z / s);

    public static FEVector3D operator * (FEVector3D v, int s) => new FEVector3D (v.x * s, v.y * s, v.z * s);

    public static FEVector3D operator * (int s, FEVector3D v) => new FEVector3D (v.x * s, v.y * s, v.z * s);

    public static FEVector3D operator / (FEVector3D v, int scalar) => new FEVector3D (v.x / scalar, v.y / scalar, v.z / scalar);

    /// <summary>
    /// Component-wise product; Scale forwards here.
    /// </summary>
    public static FEVector3D operator * (FEVector3D x, FEVector3D y) => new FEVector3D (x.x * y.x, x.y * y.y, x.z * y.z);

    public static FEVector3D operator / (FEVector3D x, FEVector3D y) => new FEVector3D (x.x / y.x, x.y / y.y, x.z / y.z);

    public static FEVector3D Scale (FEVector3D x, FEVector3D y) => x * y;

    public static Fixed AngleBetween (FEVector3D x, FEVector3D y) => x.AngleBetween (y);

    /// <summary>
    /// Projects x onto y as y * (x·y / |y|²), so (2,3,0) projected onto (1,0,0) gives (2,0,0).
    /// </summary>
    public static FEVector3D Project (FEVector3D x, FEVector3D y) => y * (x.Dot (y) / y.sqrMagnitude);
}
