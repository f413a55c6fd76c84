/*
 * Holds the weld settings edited in the panel and turns them, together with a workpiece's markups
 * and a corner-change flag, into one XML string and back. AddWeldParamAsAttributes writes a
 * SelectedWorkpieces root holding SelectedMarkupWP, with WeldParameters, MarkupParameters and
 * SequenceParameters children. The three read methods each scan the whole string on their own,
 * picking out the Parameter or Markup elements they need by name. Each number has a text twin for
 * input boxes, and setting the text parses it into the number. TransportSpeed, StartTime and
 * EndTime raise WeldingParamModified on every set.
 */
using DRAVEVIO.Robotics.RobotStudio.Stations;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public class WeldParameters : ViewBase
    {
        public event EventHandler WeldingParamModified;
        protected virtual void OnWeldParamModified()
        {
            WeldingParamModified?.Invoke(this, EventArgs.Empty);
        }
        private double _transportSpeed;
        public double TransportSpeed
        {
            get { return _transportSpeed; }
            set
            {
                _transportSpeed = value;
                NotifyPropertyChanged(nameof(TransportSpeed));
                OnWeldParamModified();
            }
        }
        public string UITransportSpeed
        {
            get { return _uiTransportSpeed; }
            set
            {
                _uiTransportSpeed = value;
                TransportSpeed = !string.IsNullOrEmpty(_uiTransportSpeed) ? Convert.ToDouble(value) : 0;
                NotifyPropertyChanged(nameof(UITransportSpeed));
            }
        }
        private double _wireSize;
        /// <summary>
        /// Unlike TransportSpeed, StartTime and EndTime, changes here and to Efficiency do not
        /// raise WeldingParamModified.
        /// </summary>
        public double WireSize
        {
            get { return _wireSize; }
            set
            {
                _wireSize = value;
                NotifyPropertyChanged(nameof(WireSize));
            }
        }
        public string UIWireSize
        {
            get { return _uiWireSize; }
            set
            {
                _uiWireSize = value;
                WireSize = !string.IsNullOrEmpty(_uiWireSize) ? Convert.ToDouble(value) : 0;
                NotifyPropertyChanged(nameof(UIWireSize));
            }
        }
        private double _efficiency;
        public double Efficiency
        {
            get { return _efficiency; }
            set
            {
                _efficiency = value;
                NotifyPropertyChanged(nameof(Efficiency));
            }
        }
        public string UIEfficiency
        {
            get { return _uiEfficiency; }
            set
            {
                _uiEfficiency = value;
                Efficiency = !string.IsNullOrEmpty(_uiEfficiency) ? Convert.ToDouble(value) : 0;
                NotifyPropertyChanged(nameof(UIEfficiency));
            }
        }
        private double _startTime;
        public double StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                NotifyPropertyChanged(nameof(StartTime));
                OnWeldParamModified();
            }
        }
        public string UIStartTime
        {
            get { return _uiStartTime; }
            set
            {
                _uiStartTime = value;
                StartTime = !string.IsNullOrEmpty(_uiStartTime) ? Convert.ToDouble(value) : 0;
                NotifyPropertyChanged(nameof(UIStartTime));
            }
        }
        private double _endTime;
        public double EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;
                NotifyPropertyChanged(nameof(EndTime));
                OnWeldParamModified();
            }
        }
        public string UIEndTime
        {
            get { return _uiEndTime; }
            set
            {
                _uiEndTime = value;
                EndTime = !string.IsNullOrEmpty(_uiEndTime) ? Convert.ToDouble(value) : 0;
                NotifyPropertyChanged(nameof(UIEndTime));
            }
        }
        public WeldParameters()
        {
        }
        private double _wireFeedSpeed;
        private double _weldSpeed;
        /// <summary>
        /// Starting text values. The transport speed text defaults to "1000", the same value
        /// ReadFromAttribute substitutes for a zero or unparsable speed.
        /// </summary>
        private string _uiTransportSpeed = "1000";
        private string _uiWireSize = "0";
        private string _uiEfficiency = "0";
        private string _uiStartTime = "0";
        private string _uiEndTime = "0";
    }

    public class WeldParamXmlHelper
    {
        /// <summary>
        /// Returns an empty string when selectedGc is null. Otherwise the writer emits UTF-8 into
        /// an in-memory stream. Any exception while writing is logged, and whatever was written
        /// before the failure is still returned.
        /// </summary>
        public static string AddWeldParamAsAttributes(ObservableCollection<MarkupPair> markupDetails, WeldParameters weldingParameters, GraphicComponent selectedGc, SequenceParameters seqParam)
        {
            if (selectedGc != null)
            {
                MemoryStream memory = new MemoryStream();
                using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memory, System.Text.Encoding.UTF8))
                {
                    try
                    {
                        StartXmlWriter(xmlTextWriter, selectedGc, markupDetails, weldingParameters, seqParam);
                    }
                    catch (Exception ex)
                    {
                        Common.Helper.ErrorLog(ex);
                    }
                    // BaseStream is the same MemoryStream, and Close flushes buffered output into
                    // it. ToArray still works on a closed MemoryStream, so reading it after the
                    // using block is valid.
                    memory = (MemoryStream)xmlTextWriter.BaseStream;
                    xmlTextWriter.Close();
                }
                return Common.Helper.UTF8ByteArrayToString(memory.ToArray());
            }
            return string.Empty;
        }
        private static void StartXmlWriter(XmlTextWriter xmlTextWriter, GraphicComponent selectedGc, ObservableCollection<MarkupPair> markupDetails, WeldParameters weldingParameters, SequenceParameters seqParam)
        {
            // Writes the XML declaration before the single root element; each nested call closes
            // what it opens.
            xmlTextWriter.WriteStartDocument();
            WriteRootNode(xmlTextWriter, selectedGc, markupDetails, weldingParameters, seqParam);
        }

        private static void WriteRootNode(XmlTextWriter xmlTextWriter, GraphicComponent selectedGc, ObservableCollection<MarkupPair> markupDetails, WeldParameters weldingParameters, SequenceParameters seqParam)
        {
            xmlTextWriter.WriteStartElement("SelectedWorkpieces");
            xmlTextWriter.WriteAttributeString("name", "Workpieces");
            WriteWorkpieceNode(xmlTextWriter, selectedGc, markupDetails, weldingParameters, seqParam);
            xmlTextWriter.WriteEndElement();
        }

        private static void WriteWorkpieceNode(XmlTextWriter xmlTextWriter, GraphicComponent selectedGc, ObservableCollection<MarkupPair> markupDetails, WeldParameters weldingParameters, SequenceParameters seqParam)
        {
            // The three sections are written in a fixed order, but the readers do not depend on it
            // because they scan by element name.
            xmlTextWriter.WriteStartElement("SelectedMarkupWP");
            xmlTextWriter.WriteAttributeString("name", selectedGc.Name);
            xmlTextWriter.WriteAttributeString("UniqueId", selectedGc.UniqueId);

            //Write Welding Params
            xmlTextWriter.WriteStartElement("WeldParameters");
            WriteParamNode(xmlTextWriter, weldingParameters);
            xmlTextWriter.WriteEndElement();

            //Write Markup Params
            xmlTextWriter.WriteStartElement("MarkupParameters");
            WriteMarkupParamNode(xmlTextWriter, markupDetails);
            xmlTextWriter.WriteEndElement();

            //Write Sequence Params
            xmlTextWriter.WriteStartElement("SequenceParameters");
            // Throws when seqParam is null. AddWeldParamAsAttributes catches and logs this and
            // returns the partial output.
            WriteSequenceParamNode(xmlTextWriter, seqParam.IsCornerChanged);
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteEndElement();
        }

        private static void WriteSequenceParamNode(XmlTextWriter xmlTextWriter, bool isCornerChange)
        {
            xmlTextWriter.WriteStartElement("Parameter");
            xmlTextWriter.WriteAttributeString("name", "IsCornerChanged");
            // bool.ToString gives "True" or "False", which Convert.ToBoolean reads back in
            // ReadFromAttributeSequenceParameters.
            xmlTextWriter.WriteAttributeString("Value", isCornerChange.ToString());
            xmlTextWriter.WriteEndElement();
        }

        private static void WriteMarkupParamNode(XmlTextWriter xmlTextWriter, ObservableCollection<MarkupPair> markupDetails)
        {
            // Writes one Markup element per pair, in collection order, keyed by name and UniqueId.
            // The attribute names come from WeldParamType member names, and
            // ReadFromAttributeMarkupSpecific looks them up as literal strings. Renaming either
            // enum member would therefore stop those values being read.
            foreach (MarkupPair pair in markupDetails)
            {
                xmlTextWriter.WriteStartElement("Markup");
                xmlTextWriter.WriteAttributeString("name", pair.Name);
                xmlTextWriter.WriteAttributeString("UniqueId", pair.UniqueID);
                // Numbers are formatted with the current culture, and the readers parse with the
                // current culture. Values therefore round-trip only when writing and reading run
                // under matching cultures.
                xmlTextWriter.WriteAttributeString(WeldParamType.WireFeedSpeed.ToString(), pair.Wirefeed.ToString());
                xmlTextWriter.WriteAttributeString(WeldParamType.WeldSpeed.ToString(), pair.WeldSpeed.ToString());
                xmlTextWriter.WriteEndElement();

            }
        }

        /// <summary>
        /// Writes five Parameter elements with name and Value attributes. The names must match the
        /// literal case labels in ReadFromAttribute.
        /// </summary>
        private static void WriteParamNode(XmlTextWriter xmlTextWriter, WeldParameters weldingParameters)
        {
            xmlTextWriter.WriteStartElement("Parameter");
            xmlTextWriter.WriteAttributeString("name", WeldParamType.TransportSpeed.ToString());
            xmlTextWriter.WriteAttributeString("Value", weldingParameters.TransportSpeed.ToString());
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("Parameter");
            xmlTextWriter.WriteAttributeString("name", WeldParamType.WireSize.ToString());
            xmlTextWriter.WriteAttributeString("Value", weldingParameters.WireSize.ToString());
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("Parameter");
            xmlTextWriter.WriteAttributeString("name", WeldParamType.Efficiency.ToString());
            xmlTextWriter.WriteAttributeString("Value", weldingParameters.Efficiency.ToString());
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("Parameter");
            xmlTextWriter.WriteAttributeString("name", WeldParamType.StartTime.ToString());
            xmlTextWriter.WriteAttributeString("Value", weldingParameters.StartTime.ToString());
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("Parameter");
            xmlTextWriter.WriteAttributeString("name", WeldParamType.EndTime.ToString());
            xmlTextWriter.WriteAttributeString("Value", weldingParameters.EndTime.ToString());
            xmlTextWriter.WriteEndElement();
        }

        public static WeldParameters ReadFromAttribute(string wpAttribute)
        {

            // Starts from a default object, so parameters absent from the XML keep 0 for the
            // numbers, while UITransportSpeed keeps its "1000" text.
            WeldParameters wp = new WeldParameters();
            XmlTextReader xmlTextReader = new XmlTextReader(new MemoryStream(Common.Helper.StringToUTF8ByteArray(wpAttribute)));
            // With a null resolver, the reader does not fetch external DTDs or entities referenced
            // in the string.
            xmlTextReader.XmlResolver = null;
            try
            {
                while (xmlTextReader.Read())
                {
                    // Matches every Parameter element anywhere in the document. This includes the
                    // IsCornerChanged one under SequenceParameters, which matches no case and is
                    // ignored.
                    if (xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.Name == "Parameter")
                    {
                        if (xmlTextReader.AttributeCount > 0)
                        {
                            // When there is no name attribute, the reader stays on the element,
                            // whose Value is empty, so no case matches.
                            xmlTextReader.MoveToAttribute("name");
                            switch (xmlTextReader.Value)
                            {
                                case "TransportSpeed":
                                    xmlTextReader.MoveToAttribute("Value");
                                    // TryParse leaves 0 on failure, and 0 is then replaced by
                                    // 1000: "abc" or "0" gives 1000, while "250" gives 250.
                                    // Setting UITransportSpeed parses the same text again, so
                                    // TransportSpeed is set, and WeldingParamModified raised,
                                    // twice.
                                    double.TryParse(xmlTextReader.Value, out double dValue);
                                    wp.TransportSpeed = (dValue == 0) ? 1000 : dValue;
                                    wp.UITransportSpeed = wp.TransportSpeed.ToString();
                                    break;
                                case "WireSize":
                                    xmlTextReader.MoveToAttribute("Value");
                                    // Unlike transport speed, the other values keep 0 on a parse
                                    // failure, with no substitute.
                                    double.TryParse(xmlTextReader.Value, out double dvalue);
                                    wp.WireSize = dvalue;
                                    wp.UIWireSize = wp.WireSize.ToString();
                                    break;
                                case "Efficiency":
                                    xmlTextReader.MoveToAttribute("Value");
                                    double.TryParse(xmlTextReader.Value, out double dValue1);
                                    wp.Efficiency = dValue1;
                                    wp.UIEfficiency = wp.Efficiency.ToString();
                                    break;
                                case "StartTime":
                                    xmlTextReader.MoveToAttribute("Value");
                                    double.TryParse(xmlTextReader.Value, out double dValue2);
                                    wp.StartTime = dValue2;
                                    wp.UIStartTime = wp.StartTime.ToString();
                                    break;
                                case "EndTime":
                                    xmlTextReader.MoveToAttribute("Value");
                                    double.TryParse(xmlTextReader.Value, out double dValue3);
                                    wp.EndTime = dValue3;
                                    wp.UIEndTime = wp.EndTime.ToString();
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Malformed XML stops the scan. Parameters read before the error keep their
                // values, and the object is still returned.
                Common.Helper.ErrorLog(ex);
            }
            return wp;
        }
        /// <summary>
        /// Updates matching pairs of markupDetails in place and returns a new collection holding
        /// just those pairs, in the order their Markup elements appear. Pairs with no matching
        /// element are left untouched and are not in the result.
        /// </summary>
        public static ObservableCollection<MarkupPair> ReadFromAttributeMarkupSpecific(string wpAttribute, ObservableCollection<MarkupPair> markupDetails)
        {

            XmlTextReader xmlTextReader = new XmlTextReader(new MemoryStream(Common.Helper.StringToUTF8ByteArray(wpAttribute)));
            xmlTextReader.XmlResolver = null;
            ObservableCollection<MarkupPair> updatedMarkupDetails = new ObservableCollection<MarkupPair>();

            try
            {
                while (xmlTextReader.Read())
                {
                    if (xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.Name == "Markup")
                    {
                        if (xmlTextReader.AttributeCount > 0)
                        {
                            xmlTextReader.MoveToAttribute("name");
                            string markupName = xmlTextReader.Value;
                            if (!string.IsNullOrEmpty(markupName))
                            {
                                // Matching is by Name only, and the first match wins. Unknown
                                // names are skipped, and a name repeated in the XML adds the same
                                // pair to the result twice.
                                MarkupPair pair = markupDetails.FirstOrDefault(x => x.Name == markupName);
                                if (pair != null)
                                {
                                    xmlTextReader.MoveToAttribute("WireFeedSpeed");
                                    // An unparsable value becomes 0 and is still written to the
                                    // pair. Wirefeed and WeldSpeed each raise MarkupPairModified,
                                    // and UIWeldSpeed sets WeldSpeed again, so one markup can
                                    // raise the event three times.
                                    double.TryParse(xmlTextReader.Value, out double wirefeed);
                                    pair.Wirefeed = wirefeed;

                                    xmlTextReader.MoveToAttribute("WeldSpeed");
                                    double.TryParse(xmlTextReader.Value, out double weldSpeed);
                                    pair.WeldSpeed = weldSpeed;
                                    pair.UIWeldSpeed = weldSpeed.ToString();
                                    updatedMarkupDetails.Add(pair);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Pairs updated before an error keep their new values and appear in the partial
                // result that is returned.
                Common.Helper.ErrorLog(ex);
            }
            return updatedMarkupDetails;
        }
        public static SequenceParameters ReadFromAttributeSequenceParameters(string wpAttribute)
        {
            // Defaults to false, which is kept when no IsCornerChanged parameter is found.
            SequenceParameters seqParam = new SequenceParameters(false);

            XmlTextReader xmlTextReader = new XmlTextReader(new MemoryStream(Common.Helper.StringToUTF8ByteArray(wpAttribute)));
            xmlTextReader.XmlResolver = null;
            try
            {
                while (xmlTextReader.Read())
                {
                    if (xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.Name == "Parameter")
                    {
                        if (xmlTextReader.AttributeCount > 0)
                        {
                            xmlTextReader.MoveToAttribute("name");
                            if (xmlTextReader.Value == "IsCornerChanged")
                            {
                                xmlTextReader.MoveToAttribute("Value");
                                // Convert.ToBoolean accepts "True" or "False" in any letter case.
                                // Other text throws FormatException, which is caught and logged,
                                // leaving the flag at its prior value.
                                seqParam.IsCornerChanged = Convert.ToBoolean(xmlTextReader.Value);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Helper.ErrorLog(ex);
            }
            return seqParam;
        }
    }
}
