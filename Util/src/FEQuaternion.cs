/// <summary>
/// Represents rotations as fixed-point quaternions, with w as the real part and (x, y, z) as the
/// vector part. The component constructors and the addition, subtraction and quaternion-product
/// operators renormalize their results. Negation, scalar multiplication, Conj and object
/// initializers keep the raw components, which is how Inverse scales by 1/|q|² and Slerp weights
/// its terms before the final sum renormalizes. Conversions link quaternions to Euler angles,
/// angle-axis pairs, rotation matrices and look directions, and FromAxes and LookRotation both go
/// through FromRotationMatrix. Vectors are rotated by the operator that takes an FEVector3D, and
/// Lerp and Slerp blend rotations, using Dot to detect opposite hemispheres.
/// </summary>
public struct FEQuaternion {
    public Fixed w, x, y, z;

    public FEQuaternion(Fixed _w, Fixed _x, Fixed _y, Fixed _z) {
        w = _w;
        x = _x;
        y = _y;
        z = _z;
        // Normalizing here makes every quaternion built through this constructor unit length,
        // unless all four inputs are zero, in which case Normalize leaves it at zero.
        Normalize();
    }

    public FEQuaternion(Fixed _real, FEVector3D _img) {
        w = _real;
        x = _img.x;
        y = _img.y;
        z = _img.z;
        Normalize();
    }

    /// <summary>
    /// Copies the components without normalizing, so the normalize property can normalize a copy
    /// and leave the original untouched.
    /// </summary>
    public FEQuaternion(FEQuaternion other) {
        w = other.w;
        x = other.x;
        y = other.y;
        z = other.z;
    }

    public Fixed Real() { return w; }
    public FEVector3D Unreal() { return new FEVector3D(x, y, z); }

    public override int GetHashCode() {
        // Both the hash and == are built from the same four components, so quaternions that
        // compare equal also hash equally.
        return (x.GetHashCode() << 24) + (y.GetHashCode() << 16) + (z.GetHashCode() << 8) + w.GetHashCode();
    }

    public override bool Equals(object obj) {
        if (obj is FEQuaternion) {
            return this == (FEQuaternion)obj;
        } else return false;
    }

    public static bool operator ==(FEQuaternion x, FEQuaternion y) {
        // This is an exact component comparison, so q and -q compare unequal even though they
        // describe the same rotation.
        return x.w == y.w && x.Unreal() == y.Unreal();
    }

    public static bool operator !=(FEQuaternion x, FEQuaternion y) {
        return !(x == y);
    }

    public static FEQuaternion operator +(FEQuaternion x, Fixed y) {
        FEQuaternion temp = x;
        temp.w += y;
        // Only the real part changes before renormalizing; for example, identity + 1 gives
        // (2,0,0,0), which normalizes back to identity.
        return temp.normalize;
    }

    public static FEQuaternion operator -(FEQuaternion x, Fixed y) {
        return (x + y * -Fixed.One).normalize;
    }

    public static FEQuaternion operator +(FEQuaternion x, FEQuaternion y) {
        return new FEQuaternion(x.w + y.w, x.x + y.x, x.y + y.y, x.z + y.z).normalize;
    }

    public static FEQuaternion operator -(FEQuaternion x, FEQuaternion y) {
        return new FEQuaternion(x.w - y.w, x.x - y.x, x.y - y.y, x.z - y.z).normalize;
    }

    public static FEQuaternion operator *(FEQuaternion x, FEQuaternion y) {
        // The parameterless constructor yields all zeros, and the fields are then filled with the
        // Hamilton product. It is not commutative: rotating a vector by x * y applies y first,
        // then x.
        var temp = new FEQuaternion();
        temp.w = x.w * y.w - x.x * y.x - x.y * y.y - x.z * y.z;
        temp.x = x.w * y.x + x.x * y.w + x.y * y.z - x.z * y.y;
        temp.y = x.w * y.y - x.x * y.z + x.y * y.w + x.z * y.x;
        temp.z = x.w * y.z + x.x * y.y - x.y * y.x + x.z * y.w;
        return temp.normalize;
    }

    public static FEQuaternion operator -(FEQuaternion p) {
        // Built with an initializer, so no renormalization happens; -q encodes the same rotation
        // as q.
        return new FEQuaternion() { w = -p.w, x = -p.x, y = -p.y, z = -p.z };
    }

    public static FEQuaternion operator *(FEQuaternion p, Fixed rhs) {
        // Scales every component without renormalizing, which Inverse, Lerp and Slerp rely on to
        // apply their weights.
        return new FEQuaternion() { w = p.w * rhs, x = p.x * rhs, y = p.y * rhs, z = p.z * rhs };
    }

    public FEQuaternion Conj() {
        // For a unit quaternion, the conjugate is also the inverse rotation.
        return new FEQuaternion() { w = w, x = -x, y = -y, z = -z };
    }

    public FEQuaternion Inverse() {
        // The zero quaternion has no inverse, so the all-zero default value is returned instead of
        // dividing by a zero length.
        if (IsZero)
            return new FEQuaternion();
        // Computes q⁻¹ = conj(q) / |q|²; for example, (2,0,0,0) gives (2,0,0,0) * 1/4 =
        // (0.5,0,0,0).
        return Conj() * (w * w + x * x + y * y + z * z).Inverse();
    }

    public bool IsZero { 
        get { return w == 0 && x == 0 && y == 0 && z == 0; } 
    }

    public bool IsReal {
        // This is also true for the zero quaternion, which the vector rotation operator then
        // treats as no rotation.
        get { return x == 0 && y == 0 && z == 0; }
    }

    public static FEQuaternion identity {
        get { return new FEQuaternion((Fixed)1, FEVector3D.zero); }
    }

    public static Fixed Dot(FEQuaternion a, FEQuaternion b) {
        // For unit quaternions this is the cosine of the 4D angle between them, and a negative
        // value means they lie in opposite hemispheres.
        return a.w * b.w + a.x * b.x + a.y * b.y + a.z * b.z;
    }

    public static FEQuaternion Euler(Fixed X, Fixed Y, Fixed Z) {
        // Each half-angle sine and cosine is computed once; the products below combine them, and
        // the constructor normalizes the result.
        Fixed cosx2 = Fixed.Cos(X / 2), sinx2 = Fixed.Sin(X / 2);
        Fixed cosy2 = Fixed.Cos(Y / 2), siny2 = Fixed.Sin(Y / 2);
        Fixed cosz2 = Fixed.Cos(Z / 2), sinz2 = Fixed.Sin(Z / 2);

        Fixed w = cosx2 * cosy2 * cosz2 + sinx2 * siny2 * sinz2;
        Fixed x = cosx2 * siny2 * sinz2 + sinx2 * cosy2 * cosz2;
        Fixed y = cosx2 * siny2 * cosz2 - sinx2 * cosy2 * sinz2;
        Fixed z = cosx2 * cosy2 * sinz2 - sinx2 * siny2 * cosz2;
        return new FEQuaternion(w, x, y, z);
    }

    public FEVector3D ToEulerAngle() {
        FEVector3D t;
        // Clamping keeps the Asin argument within [-1, 1] when rounding pushes 2(wx - yz) slightly
        // outside that range.
        t.x = Fixed.Asin(Fixed.Clamp((Fixed)2 * (w * x - y * z), -Fixed.One, Fixed.One));
        t.y = Fixed.Atan2((Fixed)2 * (w * y + z * x), (Fixed)1 - (Fixed)2 * (x * x + y * y));
        t.z = Fixed.Atan2((Fixed)2 * (w * z + x * y), (Fixed)1 - (Fixed)2 * (z * z + x * x));
        return t;
    }

    public static FEQuaternion FromAngleAxis(FEVector3D p, Fixed thelta) {
        // Uses half angles because a quaternion rotates by twice the angle it encodes; for
        // example, axis (0,0,1) and angle π/2 give w = cos(π/4) ≈ 0.707 and z = sin(π/4) ≈ 0.707.
        // Normalizing the axis keeps the result unit length.
        var _w = Fixed.Cos(thelta/2);
        var _v = p.normalized * Fixed.Sin(thelta/2);
        return new FEQuaternion() { 
            w = _w,
            x = _v.x,
            y = _v.y,
            z = _v.z
        };
    }

    public void ToAngleAxis(out Fixed rfAngle, out FEVector3D rkAxis) {
        Fixed fSqrLength = x * x + y * y + z * z;
        // A zero vector part means no rotation, so the angle is zero and the x axis is returned as
        // a valid axis. Otherwise angle = 2·acos(w) expects w within [-1, 1], as in a unit
        // quaternion.
        if (fSqrLength > Fixed.Zero) {
            rfAngle = Fixed.Acos(w) * 2;
            Fixed fInvLength = fSqrLength.Sqrt().Inverse();
            rkAxis.x = x * fInvLength;
            rkAxis.y = y * fInvLength;
            rkAxis.z = z * fInvLength;
        } else {
            rfAngle = Fixed.Zero;
            rkAxis.x = Fixed.One;
            rkAxis.y = Fixed.Zero;
            rkAxis.z = Fixed.Zero;
        }
    }

    public FEQuaternion normalize {
        get {
            var t = new FEQuaternion(this);
            t.Normalize();
            return t;
        }
    }

    public void Normalize() {
        // An all-zero quaternion is left as is rather than inverting a zero length; for example,
        // (2,0,0,0) gives k = 1/2 and becomes (1,0,0,0).
        if (IsZero)
            return;
        
        var k = Fixed.Sqrt(w * w + x * x + y * y + z * z).Inverse();
        w *= k;
        x *= k;
        y *= k;
        z *= k;
    }

    public static FEQuaternion FromAxes(FEVector3D xaxis, FEVector3D yaxis, FEVector3D zaxis) {
        // Each axis becomes one column of the rotation matrix.
        FEMatrix3 kRot;
        kRot.m00 = xaxis.x;
        kRot.m10 = xaxis.y;
        kRot.m20 = xaxis.z;
        kRot.m01 = yaxis.x;
        kRot.m11 = yaxis.y;
        kRot.m21 = yaxis.z;
        kRot.m02 = zaxis.x;
        kRot.m12 = zaxis.y;
        kRot.m22 = zaxis.z;
        return FromRotationMatrix(kRot);
    }

    public static FEQuaternion LookRotation(FEVector3D look, FEVector3D up) {
        // A zero look direction has no orientation, so identity is returned.
        if (look == FEVector3D.zero) return identity;
        var _look = look.normalized;
        // The cross product stored in _up is perpendicular to both up and the look direction and
        // becomes the x column. _look2 completes the basis as the y column, and the look direction
        // is the z column.
        var _up = up.Cross(_look);
        _up.Normalize();
        var _look2 = _look.Cross(_up);
        _look2.Normalize();
        return FromAxes(_up, _look2, _look);
    }

    public static FEQuaternion FromRotationMatrix(FEMatrix3 kRot) {
        FEQuaternion q = new FEQuaternion();
        Fixed trace = kRot.m00 + kRot.m11 + kRot.m22;
        // With a positive trace, s = 4w is always above 2, so the divisions are well conditioned;
        // for the identity matrix, trace = 3 and s = 2·√4 = 4, giving w = 1 and x = y = z = 0.
        if (trace > 0) {
            Fixed s = Fixed.Sqrt(trace + Fixed.One) * 2;
            q.w = s / 4;
            q.x = (kRot.m21 - kRot.m12) / s;
            q.y = (kRot.m02 - kRot.m20) / s;
            q.z = (kRot.m10 - kRot.m01) / s;
        } else if (kRot.m00 > kRot.m11 & kRot.m00 > kRot.m22) {
            Fixed s = Fixed.Sqrt(Fixed.One + kRot.m00 - kRot.m11 - kRot.m22) * 2; // S=4*qx 
            q.w = (kRot.m21 - kRot.m12) / s;
            q.x = s / 4;
            q.y = (kRot.m01 + kRot.m10) / s;
            q.z = (kRot.m02 + kRot.m20) / s;
        } else if (kRot.m11 > kRot.m22) {
            Fixed s = Fixed.Sqrt(Fixed.One + kRot.m11 - kRot.m00 - kRot.m22) * 2; // S=4*qy
            q.w = (kRot.m02 - kRot.m20) / s;
            q.x = (kRot.m01 + kRot.m10) / s;
            q.y = s / 4;
            q.z = (kRot.m12 + kRot.m21) / s;
        } else {
            Fixed s = Fixed.Sqrt(Fixed.One + kRot.m22 - kRot.m00 - kRot.m11) * 2; // S=4*qz
            q.w = (kRot.m10 - kRot.m01) / s;
            q.x = (kRot.m02 + kRot.m20) / s;
            q.y = (kRot.m12 + kRot.m21) / s;
            q.z = s / 4;
        }
        return q;
    }

    public FEMatrix3 ToRotationMatrix() {
        FEMatrix3 kRot = new FEMatrix3();
        // The doubled components fold the factor 2 of the standard formula into each product; the
        // matrix is a pure rotation only when the quaternion is unit length.
        var _2x = x + x;
        var _2y = y + y;
        var _2z = z + z;
        var wx = _2x * w;
        var wy = _2y * w;
        var wz = _2z * w;
        var xx = _2x * x;
        var xy = _2y * x;
        var xz = _2z * x;
        var yy = _2y * y;
        var yz = _2z * y;
        var zz = _2z * z;
        kRot.m00 = Fixed.One - (yy + zz);
        kRot.m01 = xy - wz;
        kRot.m02 = xz + wy;
        kRot.m10 = xy + wz;
        kRot.m11 = Fixed.One - (xx + zz);
        kRot.m12 = yz - wx;
        kRot.m20 = xz - wy;
        kRot.m21 = yz + wx;
        kRot.m22 = Fixed.One - (xx + yy);
        return kRot;
    }

    /// <summary>
    /// Computes v + 2w(u×v) + 2u×(u×v), the expansion of q·v·q* for a unit q with vector part u. A
    /// real or zero quaternion, or a zero vector, returns v before any cross product.
    /// </summary>
    public static FEVector3D operator *(FEQuaternion rot, FEVector3D v) {
        // https://stackoverflow.com/questions/4870393/rotating-a-vector-by-a-quaternion
        if (rot.IsReal || v.IsZero)
            return v;
        FEVector3D u = new FEVector3D(rot.x, rot.y, rot.z);
        FEVector3D temp1 = u.Cross(v) * ((Fixed)2 * rot.w);
        FEVector3D temp2 = u.Cross(u.Cross(v)) * 2;
        return v + temp1 + temp2;
    }

    public override string ToString() {
        var sb = new System.Text.StringBuilder();
        // Writes the components separated by commas in w, x, y, z order.
        return sb.Append(this.w.ToString())
            .Append(',')
            .Append(this.x.ToString())
            .Append(',')
            .Append(this.y.ToString())
            .Append(',')
            .Append(this.z.ToString())
            .ToString();
    }

    public static FEQuaternion Lerp(FEQuaternion rkP, FEQuaternion rkQ, Fixed fT, bool shortestPath = false) {
        FEQuaternion result;
        var fCos = Dot(rkP, rkQ);
        // With shortestPath and a negative dot, rkQ's share is subtracted, which blends toward
        // -rkQ, the same rotation on the nearer side. The final normalize restores unit length.
        if (fCos < Fixed.Zero & shortestPath) {
            result = rkP * (Fixed.One - fT) - rkQ * fT;
        } else {
            result = rkP * (Fixed.One - fT) + rkQ * fT;
        }
        return result.normalize;
    }

    public static FEQuaternion Slerp(FEQuaternion rkP, FEQuaternion rkQ, Fixed fT, bool shortestPath = false) {
        Fixed fCos = Dot(rkP, rkQ);
        FEQuaternion rkT;
        // Flipping rkQ and the cosine together keeps the interpolation on the shorter arc.
        if (fCos.IsNegative & shortestPath) {
            fCos = -fCos;
            rkT = -rkQ;
        } else {
            rkT = rkQ;
        }
        // Uses the weights sin((1-t)θ)/sin θ and sin(tθ)/sin θ; for example, θ = π/2 and t = 0.5
        // give both weights ≈ 0.707. The sum goes through the + operator, which renormalizes.
        if (Fixed.Abs(fCos) < (Fixed)1 - Fixed.Epsilon) {
            Fixed fSin = Fixed.Sqrt((Fixed)1 - fCos*fCos);
            Fixed fAngle = Fixed.Atan2(fSin, fCos);
            Fixed fInvSin = fSin.Inverse();
            Fixed fCoeff0 = Fixed.Sin((Fixed.One - fT) * fAngle) * fInvSin;
            Fixed fCoeff1 = Fixed.Sin(fT * fAngle) * fInvSin;
            return rkP * fCoeff0 + rkT * fCoeff1;
        } else {
            // There are two situations:
            // 1. "rkP" and "rkQ" are very close(fCos ~= +1), so we can do a linear
            //    interpolation safely.
            // 2. "rkP" and "rkQ" are almost inverse of each other(fCos ~= -1), there
            //    are an infinite number of possibilities interpolation. but we haven't
            //    have method to fix this case, so just use linear interpolation here.
            return (rkP * (Fixed.One - fT) + rkT * fT).normalize;
        }
    }
}
