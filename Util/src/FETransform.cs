/// <summary>
/// Keeps a node's position, rotation and scale relative to an optional parent and derives world
/// values by walking up the parent chain on every read, with nothing cached. World setters invert
/// the parent's world transform and store the result through the local setters. Those local
/// setters, and parent, fire onChanged with the changed TransformType only when the stored value
/// differs, so assigning an equal value raises nothing. Rotate, Translate and LookAt go through the
/// same setters and raise the matching events.
/// </summary>
public class FETransform {
    /// <summary>
    /// Starts at identity (1,0,0,0) rather than the all-zero default struct, so rotations work
    /// before any assignment.
    /// </summary>
    private FEQuaternion m_localRotation = FEQuaternion.identity;

    private FEVector3D m_localPosition = FEVector3D.zero;
    private FEVector3D m_localScale = FEVector3D.one;

    public Util.Param1Actions<TransformType> onChanged = new Util.Param1Actions<TransformType>();

    private FETransform m_parent;

    public FEVector3D forward {
        get { return rotation * FEVector3D.forward; }
        // Aims the world rotation along value using world up; a zero value yields identity.
        set { rotation = FEQuaternion.LookRotation(value, FEVector3D.up); }
    }

    public FEVector3D right {
        get { return rotation * FEVector3D.right; }
    }

    public FEVector3D up {
        get { return rotation * FEVector3D.up; }
    }

    public FEVector3D TransformDirection(FEVector3D dir) {
        return rotation * dir;
    }

    public FETransform parent {
        get { return m_parent; }
        set {
            if (m_parent != value) {
                m_parent = value;
                onChanged.Fire(TransformType.Parent);
            }
        }
    }

    public FEVector3D localPosition {
        get { return m_localPosition; }
        set {
            if (m_localPosition != value) {
                m_localPosition = value;
                onChanged.Fire(TransformType.Position);
            }
        }
    }

    public FEQuaternion localRotation {
        get { return m_localRotation; }
        set {
            // Normalizing before the comparison keeps the stored rotation unit length and makes
            // the change test compare normalized forms.
            var temp = value.normalize;
            if (m_localRotation != temp) {
                m_localRotation = temp;
                onChanged.Fire(TransformType.Rotation);
            }
        }
    }

    public FEVector3D localScale {
        get { return m_localScale; }
        set {
            if (m_localScale != value) {
                m_localScale = value;
                onChanged.Fire(TransformType.Scale);
            }
        }
    }

    public FEQuaternion rotation {
        get {
            if (m_parent != null) {
                // Recurses up the chain, composing parent world rotation with the local one, so
                // the cost grows with depth.
                return m_parent.rotation * localRotation;
            } else {
                return localRotation;
            }
        }
        set {
            if (m_parent != null) {
                // Solves parent · local = value for local by left-multiplying with the parent's
                // inverse world rotation.
                localRotation = m_parent.rotation.Inverse() * value.normalize;
            } else {
                localRotation = value.normalize;
            }
        }
    }

    public FEVector3D position {
        get {
            if (m_parent != null) {
                // The local offset is scaled by the parent's world scale, then rotated by its
                // world rotation, then moved to its world position.
                return m_parent.position + m_parent.rotation * (m_parent.scale * localPosition);
            } else {
                return localPosition;
            }
        }
        set {
            if (m_parent != null) {
                // Undoes the getter in reverse order: subtract the parent position, rotate by the
                // inverse rotation, then divide by the parent scale.
                localPosition = m_parent.rotation.Inverse() * (value - m_parent.position) / m_parent.scale;
            } else {
                localPosition = value;
            }
        }
    }

    public FEVector3D scale {
        get {
            // World scale is the product of scales along the chain; rotations play no part in it.
            return parent != null ? parent.scale * localScale : localScale;
        }
        set {
            localScale = m_parent != null ? value / m_parent.scale : value;
        }
    }

    public FEVector3D LocalToWorld(FEVector3D local) {
        return position + rotation * (scale * local);
    }

    public FEVector3D WorldToLocal(FEVector3D world) {
        // Reverses LocalToWorld step by step in the opposite order.
        return rotation.Inverse() * (world - position) / scale;
    }

    public void Rotate(FEVector3D axis, Fixed angle, TransformSpace relativeTo) {
        FEQuaternion q = FEQuaternion.FromAngleAxis(axis, angle);
        Rotate(q, relativeTo);
    }

    public void Rotate(FEQuaternion q, TransformSpace relativeTo) {
        switch (relativeTo) {
            case TransformSpace.World: {
                    FEQuaternion rot = rotation;
                    // q is conjugated by the current world rotation (rot⁻¹·q·rot) and then
                    // post-multiplied onto localRotation through the setter.
                    localRotation = localRotation * rot.Inverse() * q.normalize * rot;
                    break;
                }
            case TransformSpace.Local: {
                    // Post-multiplying applies q in the node's own frame; the setter normalizes
                    // the result and fires Rotation on change.
                    localRotation *= q.normalize;
                    break;
                }
        }
    }

    private void SetDirection(FEVector3D vec, int xyz) {
        // A zero direction is ignored, and xyz values 1, 2 and 3 select the right, up or forward
        // axis to aim at vec; any other value does nothing.
        if (vec.IsZero) return;
        switch (xyz) {
            case 1: rotation = FEVector3D.right.GetRotationTo(vec, FEVector3D.up); break;
            case 2: rotation = FEVector3D.up.GetRotationTo(vec, FEVector3D.forward); break;
            case 3: rotation = FEVector3D.forward.GetRotationTo(vec, FEVector3D.right); break;
        }
    }

    public void LookAt(FEVector3D targetPoint) {
        LookAt(targetPoint, FEVector3D.up);
    }

    public void LookAt(FEVector3D targetPoint, FEVector3D up) {
        // The direction runs from this node's world position to the target, so a target at that
        // position yields identity.
        rotation = FEQuaternion.LookRotation(targetPoint - position, up);
    }

    public void Translate(FEVector3D d, TransformSpace relativeTo) {
        switch (relativeTo) {
            case TransformSpace.Local:
                // d is rotated by localRotation only, with no scale applied, before being added to
                // localPosition.
                this.localPosition += localRotation * d;
                break;
            case TransformSpace.World:
                if (m_parent != null) {
                    // A world displacement is converted into parent space by rotation and scale
                    // only, with no subtraction of the parent position, because it is a direction
                    // rather than a point.
                    localPosition += m_parent.rotation.Inverse() * d / m_parent.scale;
                } else {
                    localPosition += d;
                }
                break;
        }
    }

    public FEVector3D TransformPoint(FEVector3D d) {
        FEMatrix4 mat = default(FEMatrix4);
        // The matrix is rebuilt from the current world position, scale and rotation on every call
        // and then applied to d.
        mat.MakeTransform(position, scale, rotation);
        return mat * d;
    }

    public override string ToString() {
        var sb = new System.Text.StringBuilder();
        // Position, rotation and scale are appended back to back with no separator between them.
        sb.Append(this.position.ToString()).Append(this.rotation.ToString()).Append(this.scale.ToString());
        return sb.ToString();
    }
}
