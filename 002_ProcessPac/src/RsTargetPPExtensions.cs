/*
 * Stores per-target process settings as named attributes on an RsTarget, and adds frame helpers
 * and target cloning. Integer and boolean settings go through the attribute read/write calls
 * directly. The target-function and tool-geometry settings are turned into XML strings with
 * XmlSerializer and stored under their own keys; reading them back deserializes the string. The
 * angle and reference-frame helpers work on the global matrices of the target's transform and
 * reference frame. CreateCopy builds a new robtarget and target in the same task as the source
 * target, then sets the copy's reference frame with the inversion helper.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace DRAVEVIO.Robotics.ProcessPac
{
    public static class RsTargetPPExtensions
    {
        /// <summary>
        /// Attribute keys under which each setting is stored on the target; each reader and writer
        /// pair uses the same key, so changing a key makes previously stored values unreadable.
        /// </summary>
        private const string cKeyInstructionType = "ppInstructionType";
        private const string cKeySearchType = "ppSearchType";
        private const string cKeyGasCupSearch = "ppGasCupSearch";
        private const string cKeySearchToolProperties = "ppSearchToolProperties";
        private const string cKeyTargetFunctionProperties = "ppTargetFunctionProperties";

        // PpInstructionType

        public static PpInstructionType GetInstructionType(this RsTarget Target)
        {
            // The second argument is the fallback passed to ReadIntAttribute, so a target that
            // never had its type set reads as Air.
            return (PpInstructionType)Target.ReadIntAttribute(cKeyInstructionType, (int)PpInstructionType.Air);
        }
        public static void SetInstructionType(this RsTarget Target, PpInstructionType InstructionType)
        {
            // The enum is stored as its integer value, so renumbering PpInstructionType changes
            // the meaning of stored attributes.
            Target.WriteIntAttribute(cKeyInstructionType, (int)InstructionType);
        }

        public static PpSearchType GetSearchType(this RsTarget Target)
        {
            // Normal is passed as the fallback value, as Air is for the instruction type.
            return (PpSearchType)Target.ReadIntAttribute(cKeySearchType, (int)PpSearchType.Normal);
        }
        public static void SetSearchType(this RsTarget Target, PpSearchType SearchType)
        {
            Target.WriteIntAttribute(cKeySearchType, (int)SearchType);
        }

        public static bool IsGasCupSearch(this RsTarget Target, bool GasCupSearch)
        {
            // Reads with false as the fallback; the GasCupSearch argument does not affect the
            // result.
            return Target.ReadBool(cKeyGasCupSearch, false);
        }
        public static void SetIsGasCupSearch(this RsTarget Target, bool GasCupSearch)
        {
            Target.WriteBool(cKeyGasCupSearch, GasCupSearch);
        }

        // RsTargetFunction properties

        public static void SetRsTargetFunctionProperties(this RsTarget Target, RsTargetFunction TargetFunction)
        {
            // Serialization failures come back as an empty string.
            string strProperties = SerializeRsRsTargetFunctionProperties(TargetFunction);
            // Writing is skipped on an empty result, so a failed serialization leaves any earlier
            // stored value in place rather than clearing it.
            if (strProperties.Length > 0)
            {
                Target.WriteString(cKeyTargetFunctionProperties, strProperties);
            }
        }
        public static void RemoveRsTargetFunctionProperties(this RsTarget Target)
        {
            // Removing the key makes HasRsTargetFunctionProperties false and
            // GetRsTargetFunctionProperties return null.
            Target.Remove(cKeyTargetFunctionProperties);
        }

        private static string SerializeRsRsTargetFunctionProperties(RsTargetFunction TargetFunction)
        {
            string strProperties = string.Empty;
            try
            {
                XmlSerializer Serializer = new XmlSerializer(typeof(RsTargetFunction));
                StringBuilder sb = new StringBuilder();
                StringWriter stringWriter = new StringWriter(sb);
                // The object passed in is not serialized itself; the result of its CleanCopy is
                // serialized instead.
                Serializer.Serialize(stringWriter, TargetFunction.CleanCopy());
                strProperties = sb.ToString();
            }
            catch { /* IGNORE EXCEPTION */ }
            return strProperties;
        }

        public static bool HasRsTargetFunctionProperties(this RsTarget Target)
        {
            // Only checks that the key exists; the stored string may still be empty or fail to
            // deserialize.
            return Target.Attributes.ContainsAttributeKey(cKeyTargetFunctionProperties);
        }
        public static RsTargetFunction GetRsTargetFunctionProperties(this RsTarget Target)
        {
            return ReadRsRsTargetFunctionAttribute(Target, cKeyTargetFunctionProperties);
        }

        private static RsTargetFunction ReadRsRsTargetFunctionAttribute(DRAVEVIO.Robotics.RobotStudio.ProjectObject Obj, string Key)
        {
            try
            {
                // Three outcomes give null: a missing key, an empty stored string, and any
                // exception while reading or deserializing.
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    RsTargetFunction rsTargetFunction = null;
                    string Value = Obj.ReadString(Key, string.Empty);
                    if (Value.Length > 0)
                    {
                        System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(RsTargetFunction));
                        rsTargetFunction = (RsTargetFunction)xmlSerializer.Deserialize(new System.IO.StringReader(Value));
                    }
                    return rsTargetFunction;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        // ProcessPac Tool Geometry Properties
        public static ProcessPacToolGeometryProperties GetGeometryProperties(this RsTarget Target)
        {
            // A fresh default instance is built on each call and returned when the key is missing
            // or reading fails.
            ProcessPacToolGeometryProperties DefaultProperties = new ProcessPacToolGeometryProperties();
            return ReadGeometryPropertiesAttribute(Target, cKeySearchToolProperties, DefaultProperties);
        }

        public static void SetGeometryProperties(this RsTarget Target, ProcessPacToolGeometryProperties ToolGeometryProperties)
        {
            // As with the target-function setter, an empty result from a failed serialization
            // means nothing is written.
            string strProperties = SerializeToolProperties(ToolGeometryProperties);
            if (strProperties.Length > 0)
            {
                Target.WriteString(cKeySearchToolProperties, strProperties);
            }
        }

        private static string SerializeToolProperties(ProcessPacToolGeometryProperties ToolGeometryProperties)
        {
            string strProperties = string.Empty;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ProcessPacToolGeometryProperties));
                StringBuilder sb = new StringBuilder();
                StringWriter stringWriter = new StringWriter(sb);
                serializer.Serialize(stringWriter, ToolGeometryProperties);
                strProperties = sb.ToString();
            }
            catch { /* IGNORE EXCEPTION */ }
            return strProperties;
        }

        private static ProcessPacToolGeometryProperties ReadGeometryPropertiesAttribute(DRAVEVIO.Robotics.RobotStudio.ProjectObject Obj, string Key, ProcessPacToolGeometryProperties Default)
        {
            try
            {
                // Unlike the missing-key case, a key that is present with an empty string returns
                // null, not Default.
                if (Obj.Attributes.ContainsAttributeKey(Key))
                {
                    ProcessPacToolGeometryProperties toolGeometryProperties = null;
                    string Value = Obj.ReadString(Key, string.Empty);
                    // Deserialization uses the same type as SerializeToolProperties, so the XML
                    // produced there round-trips here.
                    if (Value.Length > 0)
                    {
                        System.Xml.Serialization.XmlSerializer serializer =
                            new System.Xml.Serialization.XmlSerializer(typeof(ProcessPacToolGeometryProperties));
                        toolGeometryProperties = (ProcessPacToolGeometryProperties)serializer.Deserialize(new System.IO.StringReader(Value));
                    }
                    return toolGeometryProperties;
                }
                // The same Default is returned for a missing key and, in the catch block, for any
                // exception.
                return Default;
            }
            catch
            {
                return Default;
            }
        }

        // Helper methods
        public static void SetAngleXYS(this RsTarget Target, Vector3 XYS)
        {
            // The reference frame's global matrix is the frame the angles are set relative to; the
            // result replaces the transform's global matrix.
            Matrix4 matrix4 = Target.ReferenceFrame.GlobalMatrix;
            Matrix4 matrix42 = Target.Transform.GlobalMatrix;

            // The angles are applied relative to the reference frame matrix, and the returned
            // matrix becomes the target's new global transform.
            Matrix4 matrix43 = matrix42.SetAngleXYS(matrix4, XYS);

            Target.Transform.GlobalMatrix = matrix43;
        }

        public static Vector3 GetAngleXYS(this RsTarget Target)
        {
            Matrix4 matrix4 = Target.ReferenceFrame.GlobalMatrix;
            return Target.Transform.GlobalMatrix.GetAngleXYS(matrix4);
        }

        public static void SetReferenceFrameToInvertOfTarget(this RsTarget Target)
        {
            // Builds a frame at the target's position that keeps its x axis and negates y and z,
            // which is a half turn about x. It stays right-handed: x × (−y) = −z.
            Matrix4 matrix4 = new Matrix4(Target.Transform.GlobalMatrix.Translation);
            matrix4.x = Target.Transform.GlobalMatrix.x;
            // Example: a y axis of (0,1,0,0) becomes (0,−1,0,0).
            matrix4.y = Reverse(Target.Transform.GlobalMatrix.y);
            matrix4.z = Reverse(Target.Transform.GlobalMatrix.z);
            matrix4.CleanRigid();
            Target.ReferenceFrame.GlobalMatrix = matrix4;
        }
        private static Vector4 Reverse(Vector4 v)
        {
            // The w component is kept unchanged, so a direction with w = 0 stays a direction.
            return new Vector4(-v.x, -v.y, -v.z, v.w);
        }

        // Helper method for creating a target clone
        public static RsTarget CreateCopy(this RsTarget Target, string PreFix)
        {
            // The clone is added to this task's data declarations and target list, so the source
            // target must belong to a task.
            RsTask Task = Target.GetInternalParentOfType<RsTask>();

            RsRobTarget ClonedRsRobTarget = new RsRobTarget();
            // The clone's robtarget starts at the source robtarget's global frame matrix.
            ClonedRsRobTarget.Frame.GlobalMatrix = Target.RobTarget.Frame.GlobalMatrix;

            string ClonedTargetName = PreFix + Target.Name;
            // With PreFix "Copy_" and target "p10" the name is "Copy_p10"; if that is not a valid
            // RAPID name in the task, GetValidRapidName supplies one from the same prefix and
            // name.
            if (Task.IsValidRapidNameInTaskScope(ClonedTargetName) == false)
            {
                ClonedTargetName = Task.GetValidRapidName(PreFix, Target.Name, 1);
            }

            ClonedRsRobTarget.Name = ClonedTargetName;
            // External axes and configuration data are copied too, so the clone has the same robot
            // setup as the source.
            ClonedRsRobTarget.SetExternalAxes(Target.RobTarget.GetExternalAxes(false), false);
            ClonedRsRobTarget.ConfigurationData = Target.RobTarget.ConfigurationData;

            // The robtarget is declared in the task before the RsTarget that wraps it is created
            // and added.
            Task.DataDeclarations.Add(ClonedRsRobTarget);

            // The clone uses the source target's work object.
            RsTarget ClonedRsTarget = new RsTarget(Target.WorkObject, ClonedRsRobTarget);
            Task.Targets.Add(ClonedRsTarget);

            // Runs after the target is added to the task, and sets its reference frame from the
            // copied frame.
            SetReferenceFrameToInvertOfTarget(ClonedRsTarget);

            // Note: Lead-in and lead-out and tool geometry from the original target are not cloned

            return ClonedRsTarget;
        }

    }
}
