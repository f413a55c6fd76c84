/*
 * Converts a graphic component into an ArcWorkpiece markup tree with three levels. The workpiece
 * is at the top. Beneath it are group records for each direct child component that is not a Part,
 * and beneath those are part records for parts whose bodies carry wires. CreateWorkpieces builds
 * the workpiece record only when the identify flag is set, then calls AddBrowserNodes to fill it.
 * AddBrowserNodes can also be run on an existing workpiece, and starts by removing earlier entries
 * from the parent attribute lists. IsIdentifiedAsWorkpiece reads the flag back from the workpiece
 * collection.
 */
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    class WorkpieceHelper
    {
        /// <summary>
        /// When identifyAsWorkpiece is false, null is returned and no type is registered; the local
        /// passed to the factory is always null and is replaced there.
        /// </summary>
        public static ArcWorkpiece CreateWorkpieces(GraphicComponent workpiece, bool identifyAsWorkpiece)
        {
            ArcWorkpiece arcWorkpiece = null;

            if (identifyAsWorkpiece == true)
            {
                arcWorkpiece = ArcWorkpiece(workpiece, identifyAsWorkpiece, arcWorkpiece);
                AddBrowserNodes(workpiece, arcWorkpiece);

                return arcWorkpiece;
            }
            return null;
        }

        /// <summary>
        /// Registers the type under the part's name, creates a new record parented to the given
        /// group, and copies the part's id and name. The record is assigned through ref and also
        /// returned, so the caller's variable holds the latest one. A new record is created on
        /// every call.
        /// </summary>
        private static ArcMarkUpPart ArcMarkUpPart(Part part, ref ArcMarkUpPart arcMarkupPart, ArcMarkupGCG arcMarkupGcg)
        {
            CustomProjectObject.RegisterType<ArcMarkUpPart>(part.Name);
            arcMarkupPart = new ArcMarkUpPart();
            arcMarkupPart.SetParent(arcMarkupGcg);
            arcMarkupPart.PartUniqueId = part.UniqueId;
            arcMarkupPart.Name = part.Name;

            return arcMarkupPart;
        }

        private static ArcWorkpiece ArcWorkpiece(GraphicComponent workpiece, bool identifyAsWorkpiece, ArcWorkpiece arcWorkpiece)
        {
            CustomProjectObject.RegisterType<ArcWorkpiece>(workpiece.Name);
            arcWorkpiece = new ArcWorkpiece { IdentifyAsWorkpiece = identifyAsWorkpiece };
            // Parents the record to whichever station is active at the time of the call.
            arcWorkpiece.SetParent(Station.ActiveStation);
            arcWorkpiece.WorkPieceUniqueId = workpiece.UniqueId;
            arcWorkpiece.Name = workpiece.Name;
            return arcWorkpiece;
        }

        /// <summary>
        /// Follows the same pattern as the part factory: it registers the type, parents the record
        /// to the workpiece, copies the id and name, and stores the record in the caller's variable
        /// through ref.
        /// </summary>
        private static ArcMarkupGCG ArcMarkupGCG(GraphicComponent gcg, ref ArcMarkupGCG arcMarkupGCG, ArcWorkpiece arcWorkpiece)
        {
            CustomProjectObject.RegisterType<ArcMarkupGCG>(gcg.Name);
            arcMarkupGCG = new ArcMarkupGCG();
            arcMarkupGCG.SetParent(arcWorkpiece);
            arcMarkupGCG.MarkupGCGUniqueId = gcg.UniqueId;
            arcMarkupGCG.Name = gcg.Name;

            return arcMarkupGCG;
        }

        public static void AddBrowserNodes(GraphicComponent workpiece, ArcWorkpiece arcWorkpiece)
        {
            ArcMarkUpPart arcMarkupPart = null;
            ArcMarkupGCG arcMarkupGCG = null;
            bool containsWire = false;

            // If either argument is null, nothing is changed.
            if (arcWorkpiece != null && workpiece != null)
            {
                // clear GCG attribute list and part attribute list for all GCGs
                foreach (ArcMarkupGCG gcg in arcWorkpiece.MarkupGCGRefs)
                {
                    foreach (ArcMarkUpPart part in gcg.MarkupPartRefs)
                    {
                        gcg.Attributes.Remove(part.UniqueId);
                    }
                    arcWorkpiece.Attributes.Remove(gcg.UniqueId);
                }

                // first iterate over all ggc-s within the selected graphic component
                foreach (ProjectObject gcg in workpiece.Children)
                {
                    // Only direct children that are GraphicComponents but not Parts become groups;
                    // Parts sitting directly under the workpiece are not picked up.
                    if ((gcg is GraphicComponent) && !(gcg is Part))
                    {
                        GraphicComponent iteratedGcg = (gcg as GraphicComponent);

                        // A new group record is created for each such child, and arcMarkupGCG now
                        // refers to it for the part loop below.
                        ArcMarkupGCG(iteratedGcg, ref arcMarkupGCG, arcWorkpiece);

                        // add all parts within the current gcg 
                        foreach (ProjectObject part in iteratedGcg.Children)
                        {
                            if (part is Part)
                            {
                                // Reset for each part. It becomes true if any body has at least
                                // one wire; for example, bodies with 0, 0 and 3 wires give true.
                                containsWire = false;
                                Part tempPart = part as Part;

                                ArcMarkUpPart(tempPart, ref arcMarkupPart, arcMarkupGCG);

                                foreach (Body body in tempPart.Bodies)
                                {
                                    if (body.Wires.Count > 0)
                                    {
                                        containsWire = true;
                                    }
                                }

                                // The duplicate check uses the workpiece's attributes keyed by
                                // PartUniqueId. The part record is created and registered even
                                // when it is not added to the group.
                                if (containsWire == true && 
                                    arcWorkpiece.Attributes.ContainsAttributeKey(arcMarkupPart.PartUniqueId) == false)
                                {
                                    arcMarkupGCG.AddMarkupRef(arcMarkupPart);
                                }
                            }
                            else if ((part is Body) && (part.Parent.Parent is Station))
                            {
                                Body tempBody = (part as Body);

                                ArcMarkUpPart((iteratedGcg as Part), ref arcMarkupPart, arcMarkupGCG);

                                if (tempBody.Wires.Count > 0)
                                {
                                    containsWire = true;
                                }

                                if (containsWire == true &&
                                    arcWorkpiece.Attributes.ContainsAttributeKey(arcMarkupPart.PartUniqueId) == false)
                                {
                                    arcMarkupGCG.AddMarkupRef(arcMarkupPart);
                                }
                            }
                        }

                        // add non-empty gcg-s to workpiece
                        if (arcMarkupGCG.MarkupPartRefs.Any() == true)
                        {
                            arcWorkpiece.AddMarkupRef(arcMarkupGCG);
                        }
                    }
                }
            }
        }

        public static bool IsIdentifiedAsWorkpiece(GraphicComponent graphicComponent)
        {
            // Takes the first workpiece record whose id matches, converts its flag to a string,
            // and parses it back. A null WorkpieceRefs or no match yields a null string, TryParse
            // fails, and the result stays false.
            Boolean.TryParse(WorkPieceManager.Instance.WorkPieceCollection.WorkpieceRefs?.FirstOrDefault(x => x.WorkPieceUniqueId ==
                graphicComponent.UniqueId)?.IdentifyAsWorkpiece.ToString(), out bool result);

            return result;
        }
    }
}
