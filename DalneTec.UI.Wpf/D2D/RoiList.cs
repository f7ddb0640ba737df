/*
 * Keeps the ROIs shown on the image in one list, guarded by a shared lock object, and answers hit
 * tests and rectangle selections against them. New ROIs go to the front, and MoveRoiToBack sends
 * one to the end, so list order sets which ROI a point lookup finds first. Only ROIs whose linked
 * ROI exists and has ShowRoi set count as visible for lookups and selection. Queries built on the
 * visible filter are deferred LINQ sequences, so they read the list when enumerated, not when
 * returned.
 */
using DalneTec.Common.Roi;
using DalneTec.UI.Wpf.D2D.Roi;
using SharpDX;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using static DalneTec.UI.Wpf.D2D.Roi.RenderableRoi;

namespace DalneTec.UI.Wpf.D2D
{
    internal sealed class RoiList : IEnumerable<RenderableRoi>
    {
        private readonly List<RenderableRoi> _roiList = new();
        /// <summary>
        /// Exposed through ListLock so callers can hold the same lock while enumerating the list.
        /// </summary>
        private readonly object _listLock = new();

        public object ListLock => _listLock;

        /// <summary>
        /// A null LinkedRoi counts as hidden. The query is re-run on each use, so it always
        /// reflects the current list.
        /// </summary>
        private IEnumerable<RenderableRoi> _visibleRois => _roiList.Where(roi => roi.LinkedRoi?.ShowRoi ?? false);
        public int Count => _roiList.Count;

        /// <summary>
        /// Scans visible ROIs in list order and returns the first hit, so the front of the list
        /// (the latest added) wins. Returns null when nothing is under the point.
        /// </summary>
        public RenderableRoi GetFirstRoiAt(Vector2 imageLocation, ThermalImageLayer thermalLayer)
        {
            lock (_listLock)
            {
                var scale = thermalLayer.ScaleDrawToImage;
                foreach (var roi in _visibleRois)
                {
                    if (roi.IsOverRoi(imageLocation, scale))
                        return roi;
                }
            }
            return null;
        }

        public IEnumerable<RenderableRoi> GetRoisContainedBy(RectangleF rect)
        {
            // Keeps a ROI only if every vertex lies inside the rectangle.
            return _visibleRois.Where(r => r.ShapeVertices.All(n => rect.Contains(n)));
        }

        /// <summary>
        /// Selects visible ROIs that lie inside the rectangle or cross one of its four sides. The
        /// HashSet keeps each ROI at most once.
        /// </summary>
        public IEnumerable<RenderableRoi> GetRoisContainedOrIntersectedBy(RectangleF rect)
        {
            HashSet<RenderableRoi> result = new HashSet<RenderableRoi>();
           
            lock (_listLock)
            {
                foreach (var roi in _visibleRois)
                {
                    // Cheap rejection: a ROI whose bounding box misses the rectangle cannot
                    // qualify.
                    if (!rect.Intersects(roi.BoundingBox))
                        continue;

                    var hasAny = false;
                    var shapes = roi.ShapeVertices;
                    var length = shapes.Count;

                    // Stays true while each start vertex checked so far is inside the rectangle.
                    // The last vertex is tested after the loop.
                    var all = true;

                    // Walks the open edges i to i+1. Example: rectangle 0..10 with polyline
                    // (2,2),(5,5),(8,2) crosses no side, so all stays true and the ROI is added
                    // through containment.
                    for (int i = 0; i < length - 1; i++)
                    {
                        var from = shapes[i];
                        var to = shapes[i + 1];

                        if (all)
                        {
                            all = rect.Contains(from);
                        }

                        hasAny |= GeometryHelper.DoLinesIntersect(from, to, rect.TopLeft, rect.TopRight);
                        hasAny |= GeometryHelper.DoLinesIntersect(from, to, rect.TopRight, rect.BottomRight);
                        hasAny |= GeometryHelper.DoLinesIntersect(from, to, rect.BottomLeft, rect.BottomRight);
                        hasAny |= GeometryHelper.DoLinesIntersect(from, to, rect.TopLeft, rect.BottomLeft);

                        // One crossing is enough to select the ROI, so the remaining edges are
                        // skipped.
                        if (hasAny == true)
                        {
                            break;
                        }
                    }

                    if (all == true && rect.Contains(shapes[length - 1]))
                    {
                        result.Add(roi);
                    }
                    else
                    {
                        // For a closed shape, the edge from the last vertex back to the first is
                        // tested only when no open edge already crossed.
                        if (!hasAny && roi.ShapeClosed)
                        {
                            var from = shapes[0];
                            var to = shapes[length - 1];

                            hasAny |= GeometryHelper.DoLinesIntersect(from, to, rect.TopLeft, rect.TopRight);
                            hasAny |= GeometryHelper.DoLinesIntersect(from, to, rect.TopRight, rect.BottomRight);
                            hasAny |= GeometryHelper.DoLinesIntersect(from, to, rect.BottomLeft, rect.BottomRight);
                            hasAny |= GeometryHelper.DoLinesIntersect(from, to, rect.TopLeft, rect.BottomLeft);
                        }

                        if (hasAny)
                        {
                            result.Add(roi);
                        }
                    }
                }
            }
            return result;
        }

        public void MoveRoiToBack(RenderableRoi roi)
        {
            lock (_listLock)
            {
                // Unknown ROIs are ignored, so this never adds a new entry.
                if (!_roiList.Contains(roi))
                    return;

                _roiList.Remove(roi);
                _roiList.Add(roi);
            }
        }

        public void Add(RenderableRoi roi)
        {
            lock (_listLock)
            {
                // Inserting at index 0 puts the newest ROI first for GetFirstRoiAt.
                _roiList.Insert(0, roi);
            }
        }

        public RenderableRoi this[int index]
        {
            get => _roiList[index];
            set => _roiList[index] = value;
        }

        public bool Remove(RenderableRoi roi)
        {
            lock (_listLock)
            {
                return _roiList.Remove(roi);
            }
        }

        public void RemoveAt(int index)
        {
            // An out-of-range index is silently ignored instead of throwing.
            if (index < 0 || index >= _roiList.Count)
                return;

            lock (_listLock)
            {
                _roiList.RemoveAt(index);
            }
        }

        public void Clear()
        {
            lock (_listLock)
            {
                _roiList.Clear();
            }
        }

        public IEnumerable<RenderableRoi> GetVisibleRois()
        {
            return _visibleRois;
        }

        public IEnumerable<RenderableRoi> GetVisibleSelectableRois()
        {
            // Leaves out dynamic and target ROIs. The property pattern also fails on a null
            // LinkedRoi.
            return _visibleRois.Where(r => r.LinkedRoi is { IsDynamicRoi: false, IsTargetRoi: false });
        }

        IEnumerator<RenderableRoi> IEnumerable<RenderableRoi>.GetEnumerator()
        {
            return _roiList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<RenderableRoi>)this).GetEnumerator();
        }
    }
}
