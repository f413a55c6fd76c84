using System;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
    public class ArcTargetMath
    {
        #region Private Variables
        /// <summary>
        /// The reference point Matrix 
        /// The point from where the target is casted, default also the Reference Matrix
        /// </summary>  
        private Matrix4 _refFrame = new Matrix4(new Vector3());

        /// <summary>
        /// The target Matrix 
        /// </summary>    
        private Matrix4 _targetFrame = new Matrix4(new Vector3());

        #endregion
        #region Constructors and Destructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public ArcTargetMath()
        {
            _refFrame = Matrix4.Identity;
            _targetFrame = Matrix4.Identity;
        }
        
        /// <summary>
        /// Constructor to save the stickOut from an existing weld target
        /// </summary>
        public ArcTargetMath(Matrix4 RefMatrix)
        {
            this._refFrame = RefMatrix;
            this._targetFrame = RefMatrix;
        }

        /// <summary>
        /// Constructor to save the stickOut from an existing weld target
        /// </summary>
        public ArcTargetMath(Matrix4 RefMatrix, Matrix4 TargetMatrix)
        {
            this._refFrame = RefMatrix;
            this._targetFrame = TargetMatrix;
        }

        /// <summary>
        /// Constructor to save the stickOut from an existing weld target
        /// </summary>
        public ArcTargetMath(RsTarget Target)
        {
            this._refFrame = Target.ReferenceFrame.GlobalMatrix;
            this._targetFrame = Target.Transform.GlobalMatrix;

            if(!this._refFrame.IsRigid() && this._targetFrame.IsRigid())
            {
                SetRefFrameInvertOfTargetFrame();
            }
            else if(!this._refFrame.IsRigid())
            {
                //only normalize
                this._refFrame = Target.ReferenceFrame.GlobalMatrix;

                Vector3 x = new Vector3(this._refFrame.x);
                x.Normalize();
                Vector3 z = new Vector3(this._refFrame.z);
                z.Normalize();
                Vector3 y = z.Cross(x);
                y.Normalize();
                x = y.Cross(z);
                x.Normalize();

                this._refFrame.x = new Vector4(x, 0);
                this._refFrame.y = new Vector4(y, 0);
                this._refFrame.z = new Vector4(z, 0);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Get and set reference frame from the local matrix of the target with its respective euler angles. Default 
        /// reference matrix is set to the target matrix.
        /// </summary>
        public Matrix4 RefFrame
        {
            get { return _refFrame; }
            set
            {
                _refFrame = value;
            }
        }

        /// <summary>
        /// Get and set the target matrix since there is a reference point and hence it has to be in the world coordinates.
        /// </summary>
        public Matrix4 TargetFrame
        {
            get { return _targetFrame; }
            set
            {
                _targetFrame = value;
            }
        }

        #region Support Frame
        /// <summary>
        /// Get only frame in WCS
        /// Read Only Property Get TargetFrame In ref Frame, Relative to _refFrame
        /// </summary>
        public Matrix4 TargetFrameInRefFrame
        {
            get { return _refFrame.Inverse().Multiply(_targetFrame); }
        }
        #endregion
        #region WeldEquipment Variable
        /// <summary>
        /// Get and set offset of target from refreance frame
        /// </summary>
        public DRAVEVIO.Robotics.Math.Vector3 Offset
        {
            get
            {
                Matrix4 m4Inv = _refFrame.Inverse();
                Matrix4 m4 = m4Inv.Multiply(_targetFrame);
                return m4.Translation;
            }
            set
            {
                SetTargetFrameOffset(value, false);
            }
        }

        /// <summary>
        /// Get and set location, angle X,Y and spin.
        /// guarantees that the vectors x and y of the ref frame stay unchanged
        /// </summary>
        public DRAVEVIO.Robotics.Math.Vector3 AngleXYS
        {
            get
            {
                Matrix4 m4Inv = _refFrame.Inverse();
                Matrix4 pos = m4Inv.Multiply(_targetFrame);



                pos.y = Reverse(pos.y);
                pos.z = Reverse(pos.z);
                double spin = SpinAngle(pos);
                Vector3 z = new Vector3(pos.z);
                double rx = -System.Math.Atan2(z.y, z.z);
                double ax = System.Math.Sqrt((z.y * z.y) + (z.z * z.z));
                double ry = System.Math.Atan(z.x / ax);
                return new DRAVEVIO.Robotics.Math.Vector3(rx, ry, spin);
            }
            set
            {
                Matrix4 m4Inv = _refFrame.Inverse();
                Matrix4 pos = m4Inv.Multiply(_targetFrame);
                Matrix4 newFrame = FrameFromTransToolAngle(pos.Translation, value);

                _targetFrame = _refFrame.Multiply(newFrame);
            }
        }

        #endregion
        #endregion

        #region Public Trasformation, Translation and Rotation Methods

        /// <summary>
        /// Creates a deep copy of this object
        /// </summary>
        /// <returns>A new object with identical values</returns>
        public ArcTargetMath Copy()
        {
            return new ArcTargetMath(_refFrame, _targetFrame);
        }

        /// <summary>
        /// Calculation of the path angle of the ref frame
        /// Rotation axis x is moved in x,y-plane.
        /// The angle is a rotation of z-axis relatively to y-axis
        /// </summary>
        /// <returns>The path angle</returns>
        public double GetPathAngle()
        {
            Vector3 rx = new Vector3(_refFrame.x);
            double sx = System.Math.Sqrt(rx.x * rx.x + rx.y * rx.y);
            double rSp;
            if (sx > 0.001)
                rSp = System.Math.Abs(System.Math.Atan(rx.z / sx));
            else
                rSp = System.Math.PI / 2;
            if (rx.z > 0)
                return -rSp;
            return rSp;

        }

        public double GetToolXZPlaneAngle()
        {
            Matrix4 refCS = new Matrix4(_targetFrame.Translation);
            Vector3 ax = new Vector3(_refFrame.x);

            DRAVEVIO.Robotics.Math.Vector3 zRef;
            zRef = new Vector3();

            Vector3 world_z = new Vector3(0, 0, 1);

            if (world_z.AlmostEquals(ax) || (world_z.AlmostEquals(-ax)))
            {
                return System.Math.PI / 2;
            }
            zRef = world_z.Cross(ax);
            zRef.Normalize();
            ax = zRef.Cross(world_z);
            ax.Normalize();

            refCS.x = new Vector4(ax, 0);
            refCS.y = new Vector4(zRef, 0);
            refCS.z = new Vector4(world_z, 0);

            Matrix4 m4Inv = refCS.Inverse();
            Matrix4 target = m4Inv.Multiply(_targetFrame);
            Vector3 vec = new Vector3(target.z);
            Vector3 wire = vec.Multiply(-1);

            double angle = System.Math.Atan2(wire.y, wire.z);

            return System.Math.Abs(angle);
        }

        /// <summary>
        /// Sets the target position with the offset stickOut without changing heading or orientation
        /// </summary>
        /// <param name="offsetStickOut">Offset stickout as Vector3</param>
        public void SetOffsetFromStickOut(Vector3 offsetStickOut)
        {

            Vector3 AngleXYSOld = AngleXYS;

            Matrix4 refCS = new Matrix4(_refFrame.Translation);
            Vector3 ax = new Vector3(_refFrame.x);
            Vector3 zRef;
            zRef = new Vector3();
            Vector3 angleVector = new Vector3(_targetFrame.z.Multiply(-1));

            if ((angleVector.AlmostEquals(ax)) || (angleVector.AlmostEquals(-ax)))
            {
                return;
            }
            else
            {
                zRef = angleVector.Cross(ax);
                zRef.Normalize();
                Vector3 yRef = ax.Cross(zRef);
                yRef.Normalize();
                refCS.x = new Vector4(ax, 0);
                refCS.y = new Vector4(zRef, 0);
                refCS.z = new Vector4(yRef, 0);

                Matrix4 m4Inv = refCS.Inverse();
                Matrix4 target = m4Inv.Multiply(_targetFrame);

                double tcpToTarget = offsetStickOut.z;
                double angleWtoT = yRef.Angle(angleVector);
                double z = tcpToTarget * System.Math.Sin(angleWtoT);

                if (AngleXYSOld.y < 0)
                {
                    z = z * (-1);
                }

                target.Translation = new Vector3(z, offsetStickOut.y, tcpToTarget * System.Math.Cos(angleWtoT));
                _targetFrame = refCS.Multiply(target);
            }
        }


        /// <summary>
        /// Takes in account path angle, but no heading
        /// Gets the StickOut 
        /// </summary>
        /// <param name="nominalStickout">The nominal stickout</param>
        /// <returns>StickOut as a vector</returns>
        public Vector3 GetStickOut(double nominalStickout)
        {

            Matrix4 refCS = new Matrix4(_refFrame.Translation);
            Vector3 ax = new Vector3(_refFrame.x);
            Vector3 zRef;
            zRef = new Vector3();
            Vector3 angleVector = new Vector3(_targetFrame.z.Multiply(-1));

            if ((angleVector.AlmostEquals(ax)) || (angleVector.AlmostEquals(-ax)))
            {
                return new Vector3(0, 0, nominalStickout);
            }
            else
            {
                zRef = angleVector.Cross(ax);
                zRef.Normalize();
                Vector3 yRef = ax.Cross(zRef);
                yRef.Normalize();
                refCS.x = new Vector4(ax, 0);
                refCS.y = new Vector4(zRef, 0);
                refCS.z = new Vector4(yRef, 0);

                Matrix4 m4Inv = refCS.Inverse();
                Matrix4 target = m4Inv.Multiply(_targetFrame);

                Vector3 pos = new Vector3(target.Translation.x, target.Translation.y, nominalStickout);
                if (target.Translation.z != 0)
                {
                    double angleWtoT = yRef.Angle(angleVector);
                    double xAdjust = target.Translation.z * System.Math.Tan(angleWtoT);
                    double cAdjust = System.Math.Sqrt((xAdjust * xAdjust) + (target.Translation.z * target.Translation.z));
                    if (target.Translation.z >= 0)
                        pos.z = pos.z + cAdjust;
                    else
                        pos.z = pos.z - cAdjust;
                }
                return pos;
            }
        }
        #endregion

        #region Public Matrix Methods

        /// <summary>
        /// Translates the reference frame.
        /// </summary>
        /// <param name="translationOffset">newPos as new position in RCS</param>
        /// <param name="mask">the mask array with all three entries of type bool, x, y, z</param>
        /// <param name="modifyTargetMatrix">true if the target matrix has to be modified. RobotTarget Matrix stay the same.</param>
        public bool SetRcsPosition(Vector3 translationOffset, bool[] mask, bool modifyTargetMatrix)
        {
            try
            {
                if (mask == null || mask.Length != 3)
                {
                    return false;
                }

                Matrix4 m4Inv = _refFrame.Inverse();
                Matrix4 M4 = m4Inv.Multiply(_targetFrame);

                Matrix4 M4offset = new Matrix4(new Vector3(), new Vector3(0, 0, 0));
                Vector3 translation = new Vector3(0,0,0);

                if (mask[0])
                    translation.x = translationOffset.x;
                if (mask[1])
                    translation.y = translationOffset.y;
                if (mask[2])
                    translation.z = translationOffset.z;

                M4offset.Translation = translation;
                _refFrame = _refFrame.Multiply(M4offset);

                if (modifyTargetMatrix)
                    _targetFrame = _refFrame.Multiply(M4);

                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Translates the reference frame.
        /// </summary>
        /// <param name="reference">the reference frame is in WCS</param>
        /// <param name="newPos">new Position or Translation</param>
        /// <param name="mask">the mask array with all three entries of type bool</param>
        /// <param name="modRelative">true if the values of newPos should be added to the old value, false if they should be replaced</param>
        /// <param name="modifyTargetMatrix">true if the target matrix has to be modified. RobotTarget Matrix stay the same.</param>
        public bool SetRcsPosition(Matrix4 reference, Vector3 newPos, bool[] mask, bool modRelative, bool modifyTargetMatrix)
        {
            if (mask == null || mask.Length != 3)
            {
                return false;
            }

            Matrix4 m4Inv = _refFrame.Inverse();
            Matrix4 M4 = m4Inv.Multiply(_targetFrame);

            Matrix4 referenceInv = reference.Inverse();
            Matrix4 refFrameInRef = referenceInv.Multiply(_refFrame);

            Vector3 referenceTranslation = refFrameInRef.Translation;

            if (modRelative)
            {
                if (mask[0])
                    referenceTranslation.x += newPos.x;
                if (mask[1])
                    referenceTranslation.y += newPos.y;
                if (mask[2])
                    referenceTranslation.z += newPos.z;
            }
            else
            {
                if (mask[0])
                    referenceTranslation.x = newPos.x;
                if (mask[1])
                    referenceTranslation.y = newPos.y;
                if (mask[2])
                    referenceTranslation.z = newPos.z;
            }

            refFrameInRef.Translation = referenceTranslation;
            _refFrame = reference.Multiply(refFrameInRef);

            if (modifyTargetMatrix)
                _targetFrame = _refFrame.Multiply(M4);

            return true;
        }

        /// <summary>
        /// Sets the target frame based on location/translation and rotations in the reference world
        /// </summary>
        /// <param name="translation">translation</param>
        public void SetTargetLocationInRefFrame(Vector3 translation, double rx, double ry, double spin)
        {
            Matrix4 newFrame = FrameFromTransToolAngle(translation, new Vector3(rx, ry, spin));
            _targetFrame = _refFrame.Multiply(newFrame);
        }

        #region get/set targetFrame
        /// <summary>
        /// Update the robot target based on current ref and target frames
        /// </summary>
        /// <param name="target">RsTarget object to update</param>
        public void UpdateTarget(RsTarget target)
        {
            UpdateTarget(target, false);
        }

        /// <summary>
        /// Update the robot target based on current ref and target frames
        /// </summary>
        /// <param name="target">RsTarget object to update</param>
        /// <param name="keepConfigurationStatus">keep the configuration status option</param>
        public void UpdateTarget(RsTarget target, bool keepConfigurationStatus)
        {
            ConfigurationStatus confStatus = target.RobTarget.ConfigurationStatus;

            target.ReferenceFrame.GlobalMatrix = this._refFrame;
            target.Transform.GlobalMatrix = this._targetFrame;

            if (keepConfigurationStatus)
            {
                target.RobTarget.ConfigurationStatus = confStatus;
            }
        }

        public void SetRefFrameInvertOfTargetFrame()
        {
            _refFrame.Translation = _targetFrame.Translation;
            _refFrame.x = _targetFrame.x;
            _refFrame.y = Reverse(_targetFrame.y);
            _refFrame.z = Reverse(_targetFrame.z);
            _refFrame.CleanRigid();
        }

        public void SetRefFrameAsTarget(RsTarget referenceTarget)
        {
            _refFrame = new Matrix4(referenceTarget.Transform.GlobalMatrix.Translation);
            
            Vector3 z = new Vector3(referenceTarget.Transform.GlobalMatrix.z);
            z = z.Multiply(-1);
            Vector3 x = new Vector3(referenceTarget.ReferenceFrame.GlobalMatrix.x);
            Vector3 y = z.Cross(x);
            y.Normalize();
            x = y.Cross(z);
            x.Normalize();

            _refFrame.x = new Vector4(x, 0);
            _refFrame.y = new Vector4(y, 0);
            _refFrame.z = new Vector4(z, 0);
        }

        public void SetTargetRefFrame(RsTarget referenceTarget, Vector3 offset)
        {
            _refFrame = new Matrix4(referenceTarget.Transform.GlobalMatrix.Translation);

            Vector3 z = new Vector3(referenceTarget.Transform.GlobalMatrix.z);
            z = z.Multiply(-1);
            Vector3 x = new Vector3(referenceTarget.ReferenceFrame.GlobalMatrix.x);
            Vector3 y = z.Cross(x);
            y.Normalize();
            x = y.Cross(z);
            x.Normalize();

            _refFrame.x = new Vector4(x, 0);
            _refFrame.y = new Vector4(y, 0);
            _refFrame.z = new Vector4(z, 0);

            _targetFrame = referenceTarget.Transform.GlobalMatrix;

            Matrix4 m4Inv = _refFrame.Inverse();
            Matrix4 target = m4Inv.Multiply(_targetFrame);

            target.Translation = offset;
            _targetFrame = _refFrame.Multiply(target);
        }

        public void SetTargetRefFrame(RsTarget referenceTarget, double distance)
        {
            _refFrame = new Matrix4(referenceTarget.Transform.GlobalMatrix.Translation);

            Vector3 z = new Vector3(referenceTarget.Transform.GlobalMatrix.z);
            z = z.Multiply(-1);
            Vector3 x = new Vector3(referenceTarget.ReferenceFrame.GlobalMatrix.x);
            Vector3 y = z.Cross(x);
            y.Normalize();
            x = y.Cross(z);
            x.Normalize();

            _refFrame.x = new Vector4(x, 0);
            _refFrame.y = new Vector4(y, 0);
            _refFrame.z = new Vector4(z, 0);

            _targetFrame = referenceTarget.Transform.GlobalMatrix;

            Matrix4 m4Inv = _refFrame.Inverse();
            Matrix4 target = m4Inv.Multiply(_targetFrame);

            target.Translation = new Vector3(0, 0, distance);
            _targetFrame = _refFrame.Multiply(target);
        }

        /// <summary>
        /// Set Target Frame in a way, that the wire coincides with the -z-axis of the reference of the given RsTarget
        /// </summary>
        /// <param name="referenceTarget"> The RsTarget from where the -z-axis of the reference is taken</param>
        public void SetTargetRefFrame(RsTarget referenceTarget)
        {
            Matrix4 m4Inv = _refFrame.Inverse();
            Matrix4 target = m4Inv.Multiply(_targetFrame);

            _refFrame = new Matrix4(referenceTarget.Transform.GlobalMatrix.Translation);

            Vector3 z = new Vector3(referenceTarget.Transform.GlobalMatrix.z);
            z = z.Multiply(-1);
            Vector3 x = new Vector3(referenceTarget.ReferenceFrame.GlobalMatrix.x);
            Vector3 y = z.Cross(x);
            y.Normalize();
            x = y.Cross(z);
            x.Normalize();

            _refFrame.x = new Vector4(x, 0);
            _refFrame.y = new Vector4(y, 0);
            _refFrame.z = new Vector4(z, 0);

            _targetFrame = referenceTarget.Transform.GlobalMatrix;

            m4Inv = _refFrame.Inverse();
            Matrix4 newTarget = m4Inv.Multiply(_targetFrame);

            newTarget.Translation = target.Translation;
            _targetFrame = _refFrame.Multiply(newTarget);

        }

        /// <summary>
        /// Rotate the reference frame by its x axis, using a fixed Z-Vector, target frame stays the same.
        /// </summary>
        /// <param name="ZVector">The z-Axis</param>
        public void RotateRefByX(Vector3 ZVector, bool ModifyTargetMatrix)
        {
            Matrix4 m4Inv = _refFrame.Inverse();
            Matrix4 target = m4Inv.Multiply(_targetFrame);

            Vector3 zVector = ZVector;
            zVector.Normalize();
            Vector3 xVector = new Vector3(_refFrame.x);

            if (!(xVector.AlmostEquals(zVector) || xVector.AlmostEquals(-zVector)))
            {
                Vector3 yVector = zVector.Cross(xVector);
                yVector.Normalize();
                zVector = xVector.Cross(yVector);
                zVector.Normalize();

                _refFrame.x = new Vector4(xVector, 0);
                _refFrame.y = new Vector4(yVector, 0);
                _refFrame.z = new Vector4(zVector, 0);

                if (ModifyTargetMatrix)
                    _targetFrame = _refFrame.Multiply(target);
            }
        }

        public void RotateTargetByZ(Vector3 xVector)
        {
            Vector3 x = xVector;
            x.Normalize();
            Vector3 z = new Vector3(_targetFrame.z);

            if (!(z.AlmostEquals(x) || z.AlmostEquals(-x)))
            {
                Vector3 y = z.Cross(x);
                y.Normalize();
                x = y.Cross(z);
                x.Normalize();

                _targetFrame.x = new Vector4(x, 0);
                _targetFrame.y = new Vector4(y, 0);
                _targetFrame.z = new Vector4(z, 0);
            }
        }


        public void SetRefX(Vector3 Vector, bool ModifyTargetMatrix)
        {
            Matrix4 target = new Matrix4();
            if (ModifyTargetMatrix)
            {
                Matrix4 m4Inv = _refFrame.Inverse();
                target = m4Inv.Multiply(_targetFrame);
            }
            Vector3 x = Vector;
            x.Normalize();
            Vector3 y = new Vector3(_refFrame.y);
            Vector3 z = new Vector3(_refFrame.z);
            if (x.AlmostEquals(z) || x.AlmostEquals(-z))
            {
                z = x.Cross(y);
                z.Normalize();
                y = z.Cross(x);
                y.Normalize();
            }
            else
            {
                y = z.Cross(x);
                y.Normalize();
                z = x.Cross(y);
                z.Normalize();
            }

            _refFrame.x = new Vector4(x, 0);
            _refFrame.y = new Vector4(y, 0);
            _refFrame.z = new Vector4(z, 0);

            if (ModifyTargetMatrix)
            {
                _targetFrame = _refFrame.Multiply(target);
            }
        }

        public void SetRefY(Vector3 Vector, bool ModifyTargetMatrix)
        {
            Matrix4 target = new Matrix4();
            if (ModifyTargetMatrix)
            {
                Matrix4 m4Inv = _refFrame.Inverse();
                target = m4Inv.Multiply(_targetFrame);
            }

            Vector3 y = Vector;
            y.Normalize();
            Vector3 x = new Vector3(_refFrame.x);
            Vector3 z = new Vector3(_refFrame.z);
            if (y.AlmostEquals(z) || y.AlmostEquals(-z))
            {
                z = x.Cross(y);
                z.Normalize();
                x = y.Cross(z);
                x.Normalize();
            }
            else
            {
                x = y.Cross(z);
                x.Normalize();
                z = x.Cross(y);
                z.Normalize();
            }

            _refFrame.x = new Vector4(x, 0);
            _refFrame.y = new Vector4(y, 0);
            _refFrame.z = new Vector4(z, 0);

            if (ModifyTargetMatrix)
            {
                _targetFrame = _refFrame.Multiply(target);
            }
        }

        public void SetRefZ(Vector3 Vector, bool ModifyTargetMatrix)
        {
            Matrix4 target = new Matrix4();
            if (ModifyTargetMatrix)
            {
                Matrix4 m4Inv = _refFrame.Inverse();
                target = m4Inv.Multiply(_targetFrame);
            }

            Vector3 z = Vector;
            z.Normalize();
            Vector3 x = new Vector3(_refFrame.x);
            Vector3 y = new Vector3(_refFrame.y);
            if (z.AlmostEquals(x) || z.AlmostEquals(-x))
            {
                x = y.Cross(z);
                x.Normalize();
                y = z.Cross(x);
                y.Normalize();
            }
            else
            {
                y = z.Cross(x);
                y.Normalize();
                x = y.Cross(z);
                x.Normalize();
            }

            _refFrame.x = new Vector4(x, 0);
            _refFrame.y = new Vector4(y, 0);
            _refFrame.z = new Vector4(z, 0);

            if (ModifyTargetMatrix)
            {
                _targetFrame = _refFrame.Multiply(target);
            }
        }

        /// <summary>
        /// Rotates the reference frame around its local axis, including (eventually)
        /// with matrix any transformation
        /// </summary>
        /// <param name="Rotation">Rotation</param>
        /// <param name="ModifyTargetMatrix">Also the RobotTarget will be absolutMoved matching
        /// the new reference to mantain the same position in the World.</param>
        public void RotateRefLocal(Vector3 Rotation, bool ModifyTargetMatrix)
        {
            Matrix4 m4Inv = _refFrame.Inverse();
            Matrix4 target = m4Inv.Multiply(_targetFrame);

            Vector3 x = new Vector3(_refFrame.x);
            _refFrame.Rotate(_refFrame.Translation, x, Rotation.x);
            Vector3 y = new Vector3(_refFrame.y);
            _refFrame.Rotate(_refFrame.Translation, y, Rotation.y);
            Vector3 z = new Vector3(_refFrame.z);
            _refFrame.Rotate(_refFrame.Translation, z, Rotation.z);

            if (ModifyTargetMatrix)
            {
                _targetFrame = _refFrame.Multiply(target);
            }
        }

        /// <summary>
        /// Sets the reference frame, with default relative to world frame, including (eventually)
        /// with matrix any transformation
        /// </summary>
        /// <param name="RefMatrix">Ref Matrix</param>
        /// <param name="ModifyTargetMatrix">Also the RobotTarget will be absolutMoved matching
        /// the new reference to mantain the same position in the World.</param>
        public void SetRef(Matrix4 RefMatrix, bool ModifyTargetMatrix)
        {
            Matrix4 m4Inv = _refFrame.Inverse();
            Matrix4 target = m4Inv.Multiply(_targetFrame);

            _refFrame = RefMatrix;

            if (ModifyTargetMatrix)
            {
                _targetFrame = _refFrame.Multiply(target);
            }
        }

        /// <summary>
        /// Set Translation (or origin) in the ReferenceFrame Matrix. Orientation stay the same.
        /// </summary>
        /// <param name="Translation">The Translation/position Vector3</param>
        /// <param name="ModifyTargetMatrix">Also the RobotTarget will be moved absolute to maintain a 
        /// fixed position in the world</param>
        public void SetRefTranslation(Vector3 Translation, bool ModifyTargetMatrix)
        {
            if (ModifyTargetMatrix)
            {
                Matrix4 m4Inv = _refFrame.Inverse();
                Matrix4 target = m4Inv.Multiply(_targetFrame);

                _refFrame.Translation = Translation;
                _targetFrame = _refFrame.Multiply(target);
            }
            else
            {
                _refFrame.Translation = Translation;
            }
        }

        public void SetRefOrientation(Vector3 xv, Vector3 yv, Vector3 zv, bool modifyTargetMatrix)
        {
            if (modifyTargetMatrix)
            {
                Matrix4 m4Inv = _refFrame.Inverse();
               Matrix4 localMatrix = m4Inv.Multiply(_targetFrame);
                
               _refFrame.x = new Vector4(xv, 0);
               _refFrame.y = new Vector4(yv, 0);
               _refFrame.z = new Vector4(zv, 0);
               _targetFrame = _refFrame.Multiply(localMatrix);
            }
            else
            {
                _refFrame.x = new Vector4(xv, 0);
                _refFrame.y = new Vector4(yv, 0);
                _refFrame.z = new Vector4(zv, 0);
            }

        }

        /// <summary>
        /// Set Translation (or origin) in the TargetFrame Matrix. Orientation stay the same.
        /// </summary>
        /// <param name="Translation">The Translation/position Vector3</param>
        public void SetTargetFrameTranslation(Vector3 Translation)
        {
            _targetFrame.Translation = Translation;
        }

        #endregion
        #endregion


        #region Target Offset, Angle XYS Settings & Gets
        public void SetTargetFrameOffset(Vector3 NewOffset, bool[] Mask)
        {
            Vector3 offset = Offset;

            if (Mask[0])
                offset.x = NewOffset.x;
            if (Mask[1])
                offset.y = NewOffset.y;
            if (Mask[2])
                offset.z = NewOffset.z;

            SetTargetFrameOffset(offset, false);
        }

        /// <summary>
        /// Set offset of target from refreance frame
        /// </summary>
        public void SetTargetFrameOffset(Vector3 Offset, bool AddRelative)
        {
            Matrix4 m4Inv = _refFrame.Inverse();
            Matrix4 target = m4Inv.Multiply(_targetFrame);

            if (AddRelative)
                target.Translation = target.Translation.Add(Offset);
            else
                target.Translation = Offset;

            _targetFrame = _refFrame.Multiply(target);
        }

        /// <summary>
        /// Set location, angle X,Y and spin in any of the three directions.
        /// </summary>
        public void SetTargetAngleXYS(Vector3 XYZ, bool[] Mask)
        {
            Vector3 angleXYS = AngleXYS;

            if (Mask[0])
                angleXYS.x = XYZ.x;
            if (Mask[1])
                angleXYS.y = XYZ.y;
            if (Mask[2])
                angleXYS.z = XYZ.z;

            SetTargetAngleXYS(angleXYS);

        }

        /// <summary>
        /// Set location, angle X,Y and spin.
        /// guarantees that the vectors x and y of the ref frame stay unchanged
        /// </summary>
        public void SetTargetAngleXYS(Vector3 XYZ)
        {
            Matrix4 m4Inv = _refFrame.Inverse();
            Matrix4 posRelative = m4Inv.Multiply(_targetFrame);

            Matrix4 newFrame = FrameFromTransToolAngle(posRelative.Translation, XYZ);

            _targetFrame = _refFrame.Multiply(newFrame);
        }

        #endregion

        #region Public Math Static Methods
        public static double SpinAngle(Matrix4 pos)
        {
            Vector3 z = new Vector3(pos.z);
            Vector3 temp = new Vector3(1, 0, 0);
            if (z.x > 0.999)
                temp.z = -0.001;
            else if (z.x < -0.999)
                temp.z = 0.001;
            temp.Normalize();
            Vector3 y = z.Cross(temp);
            y.Normalize();
            temp = y.Cross(z);
            temp.Normalize();
            Matrix4 pre = new Matrix4(new Vector3());
            pre.x = new Vector4(temp, 0);
            pre.y = new Vector4(y, 0);
            pre.z = new Vector4(z, 0);
            pre.Invert();
            Matrix4 m = pre.Multiply(pos);
            Vector3 x = new Vector3(m.x);
            return System.Math.Atan2(x.y, x.x);
        }

        /// <summary>
        /// This method makes a matrix rigid
        /// </summary>
        /// <param name="newData">Matrix to make rigid</param>
        public static Matrix4 MakeRigid(Matrix4 newData)
        {
            Matrix4 m = newData;
            m.CleanRigid();
            if (!m.IsRigid())
            {
                m = newData;

                Vector3 x = new Vector3(m.x);
                x.Normalize();
                Vector3 z = new Vector3(m.z);
                z.Normalize();
                Vector3 y = z.Cross(x);
                y.Normalize();
                x = y.Cross(z);
                x.Normalize();

                m.x = new Vector4(x, 0);
                m.y = new Vector4(y, 0);
                m.z = new Vector4(z, 0);
                m.CleanRigid();
            }
            return m;
        }
        #endregion

        #region Public Static Math Methods
        /// <summary>
        /// This method makes two matrices, one rigid translated and rotated, and one translated and localrotated. From there a reference
        /// frame is taken from the absolute rigid matrix, whereas the target frame is constructed ignoring the orientation rotation
        /// of the absolute rigid matrix, and only using the translation and local rotation of the local matrix
        /// </summary>
        /// <param name="translation">Vector3 with the translation</param>
        /// <param name="xyz">Vector3 with the local rotation of x,y and z in radians</param>
        /// <returns>Returns the forwardtransformation matrix in a Matrix4</returns>
        public static Matrix4 FrameFromTransToolAngle(Vector3 translation, Vector3 xyz)
        {
            Vector3 zRef = new Vector3();
            zRef.x = System.Math.Tan(xyz.y);
            zRef.y = -System.Math.Sin(xyz.x);
            zRef.z = System.Math.Cos(xyz.x);
            zRef.Normalize();

            Vector3 xRef = new Vector3(1.0, 0.0, 0.0);
            Vector3 yRef = zRef.Cross(xRef);
            yRef.Normalize();
            xRef = yRef.Cross(zRef);
            xRef.Normalize();

            Matrix4 refFrame = new Matrix4();
            refFrame.x = new Vector4(xRef, 0.0);
            refFrame.y = new Vector4(yRef, 0.0);
            refFrame.z = new Vector4(zRef, 0.0);

            xRef.x = System.Math.Cos(xyz.z);
            xRef.y = System.Math.Sin(xyz.z);
            xRef.z = 0.0;
            xRef.Normalize();
            zRef = new Vector3(0.0, 0.0, 1.0);
            yRef = zRef.Cross(xRef);
            yRef.Normalize();

            Matrix4 ToolFrameRotation = new Matrix4();
            ToolFrameRotation.x = new Vector4(xRef, 0.0);
            ToolFrameRotation.y = new Vector4(yRef, 0.0);
            ToolFrameRotation.z = new Vector4(zRef, 0.0);

            Matrix4 ToolFrame = refFrame.Multiply(ToolFrameRotation);

            return new Matrix4(translation) { x = ToolFrame.x, y = Reverse(ToolFrame.y), z = Reverse(ToolFrame.z) };
        }

        #endregion

        #region Private Math Calculation Methods

        public static Vector4 Reverse(Vector4 variable)
        {
            return new Vector4(-variable.x, -variable.y, -variable.z, variable.w);
        }

        internal Matrix4 RotateTargetAroundX(double angl)
        {
            Vector3 Origin = new Vector3(TargetFrame.Translation.x, TargetFrame.Translation.y, TargetFrame.Translation.z);
            Vector3 xAxis = new Vector3(TargetFrame.x.x, TargetFrame.x.y, TargetFrame.x.z);
            Matrix4 newMat = TargetFrame;

            newMat.Rotate(Origin, xAxis, angl);
            return newMat;
        }

        /// <summary>
        /// Rotate around Y Axis (spin if ref frame orientation has not been modified)
        /// </summary>
        internal Matrix4 RotateTargetAroundY(double angl)
        {
            Vector3 Origin = new Vector3(TargetFrame.Translation.x, TargetFrame.Translation.y, TargetFrame.Translation.z);
            Vector3 yAxis = new Vector3(TargetFrame.y.x, TargetFrame.y.y, TargetFrame.y.z);
            Matrix4 newMat = TargetFrame;
            newMat.Rotate(Origin, yAxis, angl);
            return newMat;
        }

        /// <summary>
        /// Rotate around Z Axis (z_rot)
        /// </summary>
        internal Matrix4 RotateTargetAroundZ(double angl)
        {
            Vector3 Origin = new Vector3(TargetFrame.Translation.x, TargetFrame.Translation.y, TargetFrame.Translation.z);
            Vector3 zAxis = new Vector3(TargetFrame.z.x, TargetFrame.z.y, TargetFrame.z.z);

            Matrix4 newMat = TargetFrame;
            newMat.Rotate(Origin, zAxis, angl);

            return newMat;
        }
        #endregion
    }
}
