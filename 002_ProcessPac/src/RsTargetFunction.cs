/*
 * Expresses one robot target relative to another as a function name plus argument text, such as
 * Offs(ref,dx,dy,dz) or RelTool(ref,dx,dy,dz\Rx:=a). The base class holds the name, the text and a
 * target id, and joins them into a call string. The two subclasses work in both directions: they
 * build the text from two targets' frames or from a given vector, or they parse a base instance's
 * text back into numbers. Built distances are frame units times 1000, rounded to two decimals, and
 * GetOffset can scale them back by 0.001. Text and numeric fields stay in step only because each
 * constructor and Update method rewrites both together.
 */
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System;
using System.Globalization;
using DRAVEVIO.Robotics.RobotStudio;

namespace DRAVEVIO.Robotics.ProcessPac
{
    public class RsTargetFunction
    {
        public string Name { get; set; } = string.Empty;

        public string Text { get; set; } = string.Empty;

        public string TargetUniqueId { get; set; } = string.Empty;

        public RsTargetFunction()
        {

        }

        public RsTargetFunction(string Name, string Text, string TargetUniqueId)
        {
            this.Name = Name;
            this.Text = Text;
            this.TargetUniqueId = TargetUniqueId;
        }

        /// <summary>
        /// Joins the name and the argument text into a call string. For example, Name "Offs" and
        /// Text "p10,100,0,-50" give "Offs(p10,100,0,-50)".
        /// </summary>
        public string GetFunctionAsString()
        {
            return this.Name + "(" + this.Text + ")";
        }

        /// <summary>
        /// Always returns a plain base instance, even when called on a subclass. Only the three
        /// strings survive the copy; the parsed offsets and Valid do not.
        /// </summary>
        public RsTargetFunction CleanCopy()
        {
            return new RsTargetFunction(this.Name, this.Text, this.TargetUniqueId);
        }
    }

    public class RsTargetOffsFunction : RsTargetFunction
    {
        /// <summary>
        /// Only the constructor that parses Text assigns this. Instances built from targets or
        /// vectors keep the default false.
        /// </summary>
        public bool Valid { get; set; }

        /// <summary>
        /// These hold the values in the text's units, that is, as written into Text, not in frame
        /// units.
        /// </summary>
        public double XOffset = 0.0;
        public double YOffset = 0.0;
        public double ZOffset = 0.0;

        public RsTargetOffsFunction()
        {

        }

        /// <summary>
        /// With the default flag, the id comes from Reference and the offset is ToPoint minus
        /// Reference. With the flag set, the id and the name in Text come from ToPoint, and the
        /// numbers come from Reference's frame alone.
        /// </summary>
        public RsTargetOffsFunction(RsTarget Reference, RsTarget ToPoint, bool changedApproach = false)
        {
            this.Name = "Offs";
            if (changedApproach == false)
            {
                this.TargetUniqueId = Reference.UniqueId;
                UpdateOffset(Reference.RobTarget, ToPoint.RobTarget);
            }
            else
            {
                this.TargetUniqueId = ToPoint.UniqueId;
                UpdateOffsetModified(Reference.RobTarget, ToPoint.RobTarget);
            }
        }

        /// <summary>
        /// Offset is taken as already in text units. It is only rounded to two decimals and is not
        /// scaled by 1000 as UpdateOffset does.
        /// </summary>
        public RsTargetOffsFunction(RsTarget Reference, Vector3 Offset)
        {
            this.Name = "Offs";
            this.TargetUniqueId = Reference.UniqueId;
            this.XOffset = System.Math.Round(Offset.x, 2);
            this.YOffset = System.Math.Round(Offset.y, 2);
            this.ZOffset = System.Math.Round(Offset.z, 2);
            // Invariant culture keeps '.' as the decimal mark, so the ',' separators stay
            // unambiguous for the parser below.
            this.Text = Reference.Name + "," + this.XOffset.ToString(CultureInfo.InvariantCulture) + "," + this.YOffset.ToString(CultureInfo.InvariantCulture) + "," + this.ZOffset.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses text of the form "name,x,y,z". Part 0, the reference name, is not read. Any other
        /// count of parts, for example a name that contains a comma, marks the result invalid.
        /// </summary>
        public RsTargetOffsFunction(RsTargetFunction TargetFunction)
        {
            this.Name = TargetFunction.Name;
            this.Text = TargetFunction.Text;
            this.TargetUniqueId = TargetFunction.TargetUniqueId;

            string[] OffsetValueStrings = this.Text.Split(new char[] { ',' });
            bool ParseFailed = false;
            if (OffsetValueStrings.Length == 4)
            {
                // Each failed field becomes 0 and sets the shared flag. The remaining fields are
                // still parsed, so a partly bad text yields mixed values with Valid false.
                this.XOffset = GetOffsetValue(OffsetValueStrings[1], ref ParseFailed);
                this.YOffset = GetOffsetValue(OffsetValueStrings[2], ref ParseFailed);
                this.ZOffset = GetOffsetValue(OffsetValueStrings[3], ref ParseFailed);
            }
            else
            {
                ParseFailed = true;
            }

            this.Valid = !ParseFailed;
        }

        /// <summary>
        /// Passing true scales text units back to frame units. For example, XOffset 123.46 gives
        /// 0.12346.
        /// </summary>
        public Vector3 GetOffset(bool ConvertRapidToSI)
        {
            Vector3 NowOffset = new Vector3();
            const double Factor = 0.001; // milli
            double P = ConvertRapidToSI ? Factor : 1.0;
            NowOffset.x = this.XOffset * P;
            NowOffset.y = this.YOffset * P;
            NowOffset.z = this.ZOffset * P;
            return NowOffset;
        }

        /// <summary>
        /// NumberStyles.Float accepts a sign, a decimal point and an exponent, but no thousands
        /// separators. Surrounding whitespace is trimmed first, so "p1, 5, 0, 0" parses.
        /// </summary>
        static double GetOffsetValue(string ValueString, ref bool ParseFailed)
        {
            double Result = 0.0;
            bool Success = double.TryParse(ValueString.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Result);
            if (Success == false)
            {
                ParseFailed = true;
                return 0.0;
            }
            return Result;
        }

        /// <summary>
        /// This is a plain difference of translations in the shared frame, and orientation is
        /// ignored. For example, 0.123456 minus 0 gives 123.456, which is rounded to 123.46.
        /// </summary>
        public void UpdateOffset(RsRobTarget Reference, RsRobTarget ToPoint)
        {
            Vector3 NowOffset;
            var vector = ToPoint.Frame.Matrix.Translation;
            NowOffset = vector.Subtract((Reference.Frame.Matrix.Translation));

            this.XOffset = System.Math.Round(NowOffset.x * 1000, 2);
            this.YOffset = System.Math.Round(NowOffset.y * 1000, 2);
            this.ZOffset = System.Math.Round(NowOffset.z * 1000, 2);
            this.Text = Reference.Name + "," + this.XOffset.ToString(CultureInfo.InvariantCulture) + "," + this.YOffset.ToString(CultureInfo.InvariantCulture) + "," + this.ZOffset.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Uses Reference's absolute frame position, not a difference. ToPoint contributes only its
        /// name to Text.
        /// </summary>
        public void UpdateOffsetModified(RsRobTarget Reference, RsRobTarget ToPoint)
        {
            this.XOffset = System.Math.Round(Reference.Frame.X * 1000, 2);
            this.YOffset = System.Math.Round(Reference.Frame.Y * 1000, 2);
            this.ZOffset = System.Math.Round(Reference.Frame.Z * 1000, 2);
            this.Text = ToPoint.Name + "," + this.XOffset.ToString(CultureInfo.InvariantCulture) + "," + this.YOffset.ToString(CultureInfo.InvariantCulture) + "," + this.ZOffset.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class RsTargetRelToolFunction : RsTargetFunction
    {
        public double Dx;
        public double Dy;
        public double Dz;
        public double Rx;
        public double Ry;
        public double Rz;
        public bool Valid { get; set; }

        public RsTargetRelToolFunction()
        {

        }

        /// <summary>
        /// This constructor chooses its id and data source the same way as the Offs version above.
        /// </summary>
        public RsTargetRelToolFunction(RsTarget Reference, RsTarget ToPoint, bool changedApproach = false)
        {
            this.Name = "RelTool";
            if (changedApproach == false)
            {
                this.TargetUniqueId = Reference.UniqueId;
                UpdateOffset(Reference.RobTarget, ToPoint.RobTarget);
            }
            else
            {
                this.TargetUniqueId = ToPoint.UniqueId;
                UpdateOffsetModified(Reference.RobTarget, ToPoint.RobTarget);
            }
        }

        /// <summary>
        /// EulerXYZ is read as degrees and only rounded to one decimal. UpdateOffset, by contrast,
        /// converts from radians.
        /// </summary>
        public RsTargetRelToolFunction(RsTarget Reference, Vector3 Offset, Vector3 EulerXYZ)
        {
            char BackSlash = '\\';
            this.Name = "RelTool";
            this.TargetUniqueId = Reference.UniqueId;
            this.Dx = System.Math.Round(Offset.x, 2);
            this.Dy = System.Math.Round(Offset.y, 2);
            this.Dz = System.Math.Round(Offset.z, 2);
            this.Text = Reference.Name + "," + this.Dx.ToString(CultureInfo.InvariantCulture) + "," + this.Dy.ToString(CultureInfo.InvariantCulture) + "," + this.Dz.ToString(CultureInfo.InvariantCulture);
            this.Rx = System.Math.Round(EulerXYZ.x, 1);
            this.Ry = System.Math.Round(EulerXYZ.y, 1);
            this.Rz = System.Math.Round(EulerXYZ.z, 1);
            // A rotation that rounds to 0.0 is left out of the text. The parser defaults missing
            // rotations to 0, so a round trip gives the same values.
            if (this.Rx != 0.0)
            {
                this.Text += BackSlash + "Rx:=" + this.Rx.ToString(CultureInfo.InvariantCulture);
            }
            if (this.Ry != 0.0)
            {
                this.Text += BackSlash + "Ry:=" + this.Ry.ToString(CultureInfo.InvariantCulture);
            }
            if (this.Rz != 0.0)
            {
                this.Text += BackSlash + "Rz:=" + this.Rz.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Expects four comma parts. The last part holds Dz, optionally followed by
        /// backslash-separated tokens, for example "30\Rx:=12.5\Rz:=-90".
        /// </summary>
        public RsTargetRelToolFunction(RsTargetFunction TargetFunction)
        {
            const char BackSlash = '\\';
            this.Name = TargetFunction.Name;
            this.Text = TargetFunction.Text;
            this.TargetUniqueId = TargetFunction.TargetUniqueId;

            string[] OffsetValueStrings = this.Text.Split(new char[] { ',' });
            bool ParseFailed = false;
            if (OffsetValueStrings.Length == 4)
            {
                this.Dx = GetOffsetValue(OffsetValueStrings[1], ref ParseFailed);
                this.Dy = GetOffsetValue(OffsetValueStrings[2], ref ParseFailed);

                // Splitting on the backslash puts Dz first and the optional rotation tokens after
                // it.
                string[] Substrings = OffsetValueStrings[3].Split(new char[] { BackSlash });
                this.Dz = GetOffsetValue(Substrings[0], ref ParseFailed);
                if (Substrings.Length > 1)
                {
                    for (int i = 1; i < Substrings.Length; i++)
                    {
                        // "Rx:=12.5" splits on '=' into "Rx:" and "12.5", and the IndexOf == 0
                        // test checks the prefix. A token with a different shape or an unknown
                        // prefix is skipped without marking the result invalid.
                        string[] RRATextStrings = Substrings[i].Trim().Split(new char[] { '=' });
                        if ((RRATextStrings.Length == 2) && (RRATextStrings[0].IndexOf("Rx:") == 0))
                        {
                            this.Rx = GetOffsetValue(RRATextStrings[1], ref ParseFailed);
                        }
                        if ((RRATextStrings.Length == 2) && (RRATextStrings[0].IndexOf("Ry:") == 0))
                        {
                            this.Ry = GetOffsetValue(RRATextStrings[1], ref ParseFailed);
                        }
                        if ((RRATextStrings.Length == 2) && (RRATextStrings[0].IndexOf("Rz:") == 0))
                        {
                            this.Rz = GetOffsetValue(RRATextStrings[1], ref ParseFailed);
                        }
                    }
                }
            }
            else
            {
                ParseFailed = true;
            }

            this.Valid = !ParseFailed;
        }

        /// <summary>
        /// Only the translation is scaled by P. The rotation is always converted from degrees to
        /// radians and set as XYZ Euler angles on the returned matrix.
        /// </summary>
        public Matrix4 GetOffset(bool ConvertRapidToSI)
        {
            const double Factor = 0.001; // milli
            double P = ConvertRapidToSI ? Factor : 1.0;
            Vector3 NowPos = new Vector3();
            NowPos.x = this.Dx * P;
            NowPos.y = this.Dy * P;
            NowPos.z = this.Dz * P;
            Vector3 NowORI = new Vector3();
            NowORI.x = Globals.DegToRad(this.Rx);
            NowORI.y = Globals.DegToRad(this.Ry);
            NowORI.z = Globals.DegToRad(this.Rz);
            return new Matrix4(NowPos) { EulerXYZ = NowORI };
        }

        static double GetOffsetValue(string ValueString, ref bool ParseFailed)
        {
            double Result = 0.0;
            bool Success = double.TryParse(ValueString.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Result);
            if (Success == false)
            {
                ParseFailed = true;
                return 0.0;
            }
            return Result;
        }

        public void UpdateOffset(RsRobTarget Reference, RsRobTarget ToPoint)
        {
            const char BackSlash = '\\';
            // Multiplying the inverse of Reference by ToPoint expresses ToPoint in Reference's own
            // frame. The offset therefore follows the reference's axes, unlike Offs, which uses
            // shared axes.
            Matrix4 InvMatrix = Reference.Frame.Matrix.Inverse();
            Matrix4 NewTransform = InvMatrix.Multiply(ToPoint.Frame.Matrix);
            this.Dx = System.Math.Round(NewTransform.Translation.x * 1000, 2);
            this.Dy = System.Math.Round(NewTransform.Translation.y * 1000, 2);
            this.Dz = System.Math.Round(NewTransform.Translation.z * 1000, 2);
            this.Text = Reference.Name + "," + this.Dx.ToString(CultureInfo.InvariantCulture) + "," + this.Dy.ToString(CultureInfo.InvariantCulture) + "," + this.Dz.ToString(CultureInfo.InvariantCulture);
            Vector3 EulerXYZ = NewTransform.EulerXYZ;
            // Angles are converted from radians and rounded to one decimal. For example, 0.5236
            // rad gives 30.0.
            this.Rx = System.Math.Round(Globals.RadToDeg(EulerXYZ.x), 1);
            this.Ry = System.Math.Round(Globals.RadToDeg(EulerXYZ.y), 1);
            this.Rz = System.Math.Round(Globals.RadToDeg(EulerXYZ.z), 1);
            if (this.Rx != 0.0)
            {
                this.Text += BackSlash + "Rx:=" + this.Rx.ToString(CultureInfo.InvariantCulture);
            }
            if (this.Ry != 0.0)
            {
                this.Text += BackSlash + "Ry:=" + this.Ry.ToString(CultureInfo.InvariantCulture);
            }
            if (this.Rz != 0.0)
            {
                this.Text += BackSlash + "Rz:=" + this.Rz.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Copies Reference's absolute position and rotation into the fields, with ToPoint
        /// supplying only the name written in Text.
        /// </summary>
        public void UpdateOffsetModified(RsRobTarget reference, RsRobTarget toPoint)
        {
            const char BackSlash = '\\';
            this.Dx = System.Math.Round(reference.Frame.X * 1000, 2);
            this.Dy = System.Math.Round(reference.Frame.Y * 1000, 2);
            this.Dz = System.Math.Round(reference.Frame.Z * 1000, 2);
            this.Text = toPoint.Name + "," + this.Dx.ToString(CultureInfo.InvariantCulture) + "," + this.Dy.ToString(CultureInfo.InvariantCulture) + "," + this.Dz.ToString(CultureInfo.InvariantCulture);
            this.Rx = System.Math.Round(Globals.RadToDeg(reference.Frame.RX), 1);
            this.Ry = System.Math.Round(Globals.RadToDeg(reference.Frame.RY), 1);
            this.Rz = System.Math.Round(Globals.RadToDeg(reference.Frame.RZ), 1);
            if (this.Rx != 0.0)
            {
                this.Text += BackSlash + "Rx:=" + this.Rx.ToString(CultureInfo.InvariantCulture);
            }
            if (this.Ry != 0.0)
            {
                this.Text += BackSlash + "Ry:=" + this.Ry.ToString(CultureInfo.InvariantCulture);
            }
            if (this.Rz != 0.0)
            {
                this.Text += BackSlash + "Rz:=" + this.Rz.ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// Value is kept as text and defaults to "0". Enabled defaults to true, and Optional to false.
    /// </summary>
    public class RsFunctionArgument
    {
        public string Value { get; set; } = "0";
        public bool Enabled { get; set; } = true;
        public bool Optional { get; set; }

        public RsFunctionArgument()
        {

        }
    }
}
