/*
 * Connects a junction trigger box to the road sections of its track tile and routes traffic
 * through it. LinkRoads finds each section child of the tile whose box overlaps the junction on
 * the XZ plane. It records every match in both directions: the section's positive or negative end
 * array gets this junction, and the junction's parallel slot and end-flag arrays get the section.
 * Exit junctions keep one extra last slot, which LinkExit and UnlinkExit fill and clear. Routing,
 * closest-road and facing queries all read these arrays, so LinkRoads must run first and again
 * after UnlinkRoads.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(BoxCollider))]
public class RoadAIJunction : RoadAIObject
{
    public TrackTile ConnectedTile
    {
        get; set;
    }

    public int ConnectedTileIndex
    {
        get; set;
    }

    /// <summary>
    /// When set and the target is on this tile, routing always leaves through slot 0 and skips the
    /// route table.
    /// </summary>
    public bool IsDynamic
    {
        get; set;
    }

    /// <summary>
    /// One slot per overlapping section, in the order found, plus a reserved last slot when IsExit.
    /// </summary>
    public RoadAISection[] m_linkedRoadSections;
    /// <summary>
    /// Parallel to m_linkedRoadSections: true when this junction was added to that section's
    /// m_positiveEndJunctions.
    /// </summary>
    public bool[] m_bLinkedRoadEnds;

    /// <summary>
    /// Indexed by the target junction's m_nIndex (same tile) or ConnectedTileIndex (other tile);
    /// holds a slot in m_linkedRoadSections, or a negative value for no route.
    /// </summary>
    public int[] m_nJunctionRouteIndex;
    public float[] m_fJunctionRouteDistances;

    /// <summary>
    /// Overwritten by GetLinkedRoadSections from the count of linked roads.
    /// </summary>
    public bool m_bHasTrafficLights = true;
    public bool m_bIsValidForHeadstart = true;
   
    public bool IsExitConnected
    {
        get
        {
            return m_linkedRoadSections[m_linkedRoadSections.Length-1] != null;
        }
    }

    public bool IsValidForHeadstart
    {
        get
        {
            return m_bIsValidForHeadstart;
        }
    }
	
    /// <summary>
    /// Hides the junction and makes its collider a disabled trigger; linking only reads the
    /// collider's center and size.
    /// </summary>
    void Start ()
    {
        gameObject.SetActive(false);

        collider.isTrigger = true;
        collider.enabled = false;
    }

    public void LinkRoads(TrackTile tile)
    {
        GetLinkedRoadSections(tile);   
    }

    // Get the highway sections linked to this junction
    private void GetLinkedRoadSections(TrackTile tile)
    {
        List<RoadAISection> roadSections = new List<RoadAISection>();

        // Precalc a bunch of stuff before entering loops
        Vector3[] junctionBoundCorners = new Vector3[4];
        // Scratch buffers reused for every section in the loop below.
        Vector3[] roadSectionBoundCorners = new Vector3[4];
        Vector3[] roadSectionBounds = new Vector3[4];
        Vector3[] junctionBounds = new Vector3[4];
        
        BoxCollider junctionCollider = (BoxCollider)collider;
        
        Bounds junctionReferenceBounds = new Bounds(junctionCollider.center, junctionCollider.size);
        Vector3 junctionHalfSize = junctionCollider.size * 0.5f;
        
        // Footprint corners at y = 0 in collider-local space: min-x/min-z, max-x/min-z,
        // min-x/max-z, max-x/max-z.
        junctionBounds[0] = new Vector3(junctionCollider.center.x - junctionHalfSize.x, 0, junctionCollider.center.z - junctionHalfSize.z );
        junctionBounds[1] = new Vector3(junctionCollider.center.x + junctionHalfSize.x, 0, junctionCollider.center.z - junctionHalfSize.z );
        junctionBounds[2] = new Vector3(junctionCollider.center.x - junctionHalfSize.x, 0, junctionCollider.center.z + junctionHalfSize.z );
        junctionBounds[3] = new Vector3(junctionCollider.center.x + junctionHalfSize.x, 0, junctionCollider.center.z + junctionHalfSize.z );

        for ( int i = 0; i < 4; ++i )
        {
            junctionBounds[i] = transform.TransformPoint( junctionBounds[i] );
        }
        // end precalc

        RoadAISection[] roadSectionsInRange = tile.GetComponentsInChildren<RoadAISection>();

        foreach ( RoadAISection roadSection in roadSectionsInRange )
        {
            BoxCollider roadSectionCollider = (BoxCollider)roadSection.collider;
            Bounds roadSectionReferenceBounds = new Bounds(roadSectionCollider.center, roadSectionCollider.size);
            Bounds transformedReferenceBounds = new Bounds(Vector3.zero, Vector3.zero);
           
            // Check bounds
            for (int i = 0; i < 4; ++i)
            {
                // Seeds the box from corner 0 and grows it with the rest, giving the junction
                // footprint's bounding box in the section's local axes.
                roadSectionBounds[i] = roadSection.transform.InverseTransformPoint(junctionBounds[i]);
                if ( i == 0 )
                {
                    // The footprint is flat, so the seed gets 10 units of height above corner 0 to
                    // give the box a vertical range for the overlap test.
                    Vector3 max = new Vector3( roadSectionBounds[i].x, roadSectionBounds[i].y + 10, roadSectionBounds[i].z );
                    transformedReferenceBounds.SetMinMax( roadSectionBounds[i], max );
                }
                else
                {
                    transformedReferenceBounds.Encapsulate( roadSectionBounds[i] );
                }
            }

            // A rotated footprint's bounding box can overlap where the real rectangles do not, so
            // a pass here only leads to the reverse test.
            if (roadSectionReferenceBounds.Intersects(transformedReferenceBounds))
            {
                var roadSectionHalfSize = roadSectionCollider.size * 0.5f;
                
                roadSectionBoundCorners[ 0 ] = new Vector3( roadSectionCollider.center.x - roadSectionHalfSize.x, 0, roadSectionCollider.center.z - roadSectionHalfSize.z );
                roadSectionBoundCorners[ 1 ] = new Vector3( roadSectionCollider.center.x + roadSectionHalfSize.x, 0, roadSectionCollider.center.z - roadSectionHalfSize.z );
                roadSectionBoundCorners[ 2 ] = new Vector3( roadSectionCollider.center.x - roadSectionHalfSize.x, 0, roadSectionCollider.center.z + roadSectionHalfSize.z );
                roadSectionBoundCorners[ 3 ] = new Vector3( roadSectionCollider.center.x + roadSectionHalfSize.x, 0, roadSectionCollider.center.z + roadSectionHalfSize.z );

                for ( int i = 0; i < 4; ++i )
                {
                    roadSectionBoundCorners[i] = roadSection.transform.TransformPoint(roadSectionBoundCorners[i]);
                }
                
                // Reverse check bounds
                Bounds junctionTransformedReferenceBounds = new Bounds(Vector3.zero, Vector3.zero);

                for (int i = 0; i < 4; ++i)
                {
                    // Same test with the roles swapped. Between them the two tests check both
                    // boxes' own axes, which is the separating-axis test for two rectangles.
                    junctionBoundCorners[i] = this.transform.InverseTransformPoint( roadSectionBoundCorners[i] );
                    if ( i == 0 )
                    {
                        Vector3 max = new Vector3( junctionBoundCorners[i].x, junctionBoundCorners[i].y + 10, junctionBoundCorners[i].z );
                        junctionTransformedReferenceBounds.SetMinMax( junctionBoundCorners[i], max );
	
                    }
                    else
                    {
                        junctionTransformedReferenceBounds.Encapsulate( junctionBoundCorners[i] );
                    }
                }

                if (junctionReferenceBounds.Intersects(junctionTransformedReferenceBounds))
                {
                    // Found intersection
                    roadSections.Add(roadSection);

                    Vector3 otherPos = roadSection.transform.position - transform.position;
                    // otherPos points from the junction to the section's origin; the section
                    // decides from it which of its ends this junction sits at.
                    bool bDriveDir = roadSection.GetDriveDirection(otherPos);

                    if (!bDriveDir)
                    {
                        if ( roadSection.m_positiveEndJunctions == null )
                        {
                            roadSection.m_positiveEndJunctions = new RoadAIJunction[1];
                        }
                        else
                        {
                            // Grows the end array by one, copies the old entries and puts this
                            // junction last. Linking the same pair twice adds a duplicate.
                            RoadAIJunction[] old = roadSection.m_positiveEndJunctions;
                            roadSection.m_positiveEndJunctions = new RoadAIJunction[roadSection.m_positiveEndJunctions.Length+1];

                            for ( int i = 0; i < old.Length; ++i )
                            {
                                roadSection.m_positiveEndJunctions[i] = old[i];
                            }
                        }

                        roadSection.m_positiveEndJunctions[roadSection.m_positiveEndJunctions.Length-1] = this;
                    }
                    else
                    {
                        if ( roadSection.m_negativeEndJunctions == null )
                        {
                            roadSection.m_negativeEndJunctions = new RoadAIJunction[1];
                        }
                        else
                        {
                            RoadAIJunction[] old = roadSection.m_negativeEndJunctions;
                            roadSection.m_negativeEndJunctions = new RoadAIJunction[roadSection.m_negativeEndJunctions.Length+1];

                            for ( int i = 0; i < old.Length; ++i )
                            {
                                roadSection.m_negativeEndJunctions[i] = old[i];
                            }
                        }

                        roadSection.m_negativeEndJunctions[roadSection.m_negativeEndJunctions.Length-1] = this;
                    }
                }
            }
        }

        // Create the links
        int roadCnt = roadSections.Count;
        // Exit junctions get one extra, still-null last slot for LinkExit.
        if (IsExit)
        {
            roadCnt += 1;
        }
        
        m_linkedRoadSections = new RoadAISection[roadCnt];
        m_bLinkedRoadEnds = new bool[roadCnt];

        // Count how many are valid
        int junctionCount = 0;

        for (int i = 0; i < roadSections.Count; ++i)
        {
            RoadAISection roadSection = roadSections[i];
            m_linkedRoadSections[i] = roadSection;

            Vector3 otherPos = roadSection.transform.position - transform.position;

            // Same test as above, so the flag matches the end array the junction was added to.
            m_bLinkedRoadEnds[i] = !roadSection.GetDriveDirection(otherPos);

            // Only sections with non-zero traffic density count as traffic arms; the exit always
            // counts.
            if ( roadSection.m_nTrafficGenDensity != 0 )
            {
                ++junctionCount;
            }
        }

        if (IsExit)
        {
            ++junctionCount;
        }

        roadSections.Clear();

        // Example: three dense sections give 3, so lights are on; one dense section plus the exit
        // gives 2, so they are off.
        m_bHasTrafficLights = (junctionCount > 2);
    }
    
    /// <summary>
    /// Returns the next junction on the way to targetJunction by picking a leaving section and
    /// passing the work to it. Its drive flag is the inverse of the slot's end flag.
    /// </summary>
    public RoadAIJunction GetRouteNextJunction(RoadAIJunction targetJunction)
    {
        RoadAISection nextRoad = null;
        bool bReverseDriveDirection = false;

        // Check that this not on the same tile
        if (targetJunction.Tile != Tile)
        {
            // A connected exit goes to another tile, so its road is used without consulting the
            // route table.
            if (IsExit && IsExitConnected)
            {
                int index = m_linkedRoadSections.Length - 1;
                nextRoad = m_linkedRoadSections[index];
                bReverseDriveDirection = !m_bLinkedRoadEnds[index];
                
                return nextRoad.GetRouteNextJunction(targetJunction, bReverseDriveDirection, !bReverseDriveDirection);
            }
            else
            {
                // Otherwise the tile swaps in a junction on this tile to aim for; null means no
                // route.
                targetJunction = Tile.FindRoutingTarget(this, targetJunction);

                if ( targetJunction == null )
                {
                    return null;
                }
            }
        }
        else if ( IsDynamic )
        {
            // A dynamic junction has only one usable road, so slot 0 is always taken.
            nextRoad = m_linkedRoadSections[0];
            bReverseDriveDirection = !m_bLinkedRoadEnds[0];
            
            return nextRoad.GetRouteNextJunction(targetJunction, bReverseDriveDirection, !bReverseDriveDirection);
        }

        // Re-checked because the target may have been replaced above; a target off this tile is
        // looked up by its ConnectedTileIndex.
        int index2 = (targetJunction.Tile == Tile) ? targetJunction.m_nIndex : targetJunction.ConnectedTileIndex;

        if ( index2 < 0 )
        {
            bReverseDriveDirection = false;
            return null;
        }

        // A negative entry means no linked section leads toward that index.
        int nextRoadIndex = m_nJunctionRouteIndex[index2];

        if (nextRoadIndex < 0)
        {
            bReverseDriveDirection = false;
            return null;
        }

        nextRoad = m_linkedRoadSections[nextRoadIndex];
        bReverseDriveDirection = !m_bLinkedRoadEnds[nextRoadIndex];

        return nextRoad.GetRouteNextJunction(targetJunction, bReverseDriveDirection, !bReverseDriveDirection);
    }
    
    /// <summary>
    /// Picks the linked section whose centre line is laterally nearest to vInPos, ignoring distance
    /// along the road. vOutPos is vInPos, pulled onto the road edge if it lies outside. If no slot
    /// is filled, it returns null and vOutPos equals vInPos.
    /// </summary>
    public RoadAISection GetClosestRoad(Vector3 vInPos, out Vector3 vOutPos)
    {
        RoadAISection found = null;
        float foundDist = Mathf.Infinity;
        
        foreach (RoadAISection roadSection in m_linkedRoadSections)
        {
            if (roadSection != null)
            {
                Vector3 vLocal = vInPos - roadSection.transform.position;
                // Absolute offset along the section's right normal, measured from the section's
                // origin.
                float fDist = Mathf.Abs(Vector3.Dot(roadSection.GetRightNormal(), vLocal));
                
                if (fDist < foundDist)
                {
                    found = roadSection;
                    foundDist = fDist;
                }
            }
        }

        vOutPos = vInPos;

        // Example: width 8 and lateral offset -6 exceed half the width, 4, so the point is clamped
        // to -4 on the same side and keeps its forward offset.
        if ( found && foundDist > found.GetWidth() * 0.5f )
        {
            Vector3 vLocal = vInPos - found.transform.position;
            float fForwardDist = Vector3.Dot( found.GetForwardNormal(), vLocal);
            float set = found.GetWidth() * 0.5f * Mathf.Sign(Vector3.Dot(found.GetRightNormal(), vLocal) );
            vOutPos = found.transform.position + found.GetForwardNormal() * fForwardDist + found.GetRightNormal() * set;
        }

        return found;
    }

    /// <summary>
    /// Returns the linked section whose leaving direction best matches vDirection, with a score of
    /// at least fDotTolerance. With the default of -1 and a unit vDirection, any non-null section
    /// qualifies.
    /// </summary>
    public RoadAISection GetExitRoadFacing(Vector3 vDirection, out bool bOutDriveDirection, float fDotTolerance = -1.0f)
    {
        int found = -1;
        float foundDot = fDotTolerance;

        for (int i = 0; i < m_linkedRoadSections.Length; ++i)
        {
            if (m_linkedRoadSections[i] != null)
            {
                float fDot = Vector3.Dot(vDirection, m_linkedRoadSections[i].transform.forward);
                
                // For sections flagged as linked at their positive end, forward is reversed before
                // scoring.
                if (m_bLinkedRoadEnds[i])
                {
                    fDot = -fDot;
                }

                // Uses >= so that on equal scores the later slot wins.
                if ( fDot >= foundDot )
                {
                    found = i;
                    foundDot = fDot;
                }
            }
        }

        if (found == -1)
        {
            bOutDriveDirection = false;
            return null;
        }

        // Outputs the drive direction used for that section, the inverse of its end flag, as in
        // routing.
        bOutDriveDirection = !m_bLinkedRoadEnds[found];
        return m_linkedRoadSections[found];
    }

    /// <summary>
    /// Tests the world point against the collider box in junction-local space, including height.
    /// </summary>
    public bool IsPointWithin(Vector3 vWorldPos)
    {
        BoxCollider bc = collider as BoxCollider;
        
        Bounds referenceBounds = new Bounds(bc.center, bc.size);
        
        Vector3 localPos = transform.InverseTransformPoint(vWorldPos);

        return referenceBounds.Contains( localPos );
    }

    /// <summary>
    /// Needs the last slot reserved for exits by GetLinkedRoadSections; the section's LinkExit
    /// supplies the end flag.
    /// </summary>
    public void LinkExit( RoadAISection section )
    {
        int index = m_linkedRoadSections.Length-1;
        m_linkedRoadSections[index] = section;
        m_bLinkedRoadEnds[index] = section.LinkExit(this);
    }

    /// <summary>
    /// Calls the section in the last slot, so an exit must be linked before it is unlinked. The end
    /// flag is left unchanged.
    /// </summary>
    public void UnlinkExit()
    {
        int index = m_linkedRoadSections.Length-1;
        m_linkedRoadSections[index].UnlinkExit(this);
        m_linkedRoadSections[index] = null;
    }

    /// <summary>
    /// Detaches this junction from every linked section, not only the exit.
    /// </summary>
    public void UnlinkRoads()
    {
        for ( int i = 0; i < m_linkedRoadSections.Length; ++i )
        {
            if (m_linkedRoadSections[i] != null)
            {
                m_linkedRoadSections[i].UnlinkExit(this);
            }
        }

        // The arrays are null afterwards, so any call that indexes them fails until LinkRoads runs
        // again.
        m_linkedRoadSections = null;
        m_bLinkedRoadEnds = null;
    }

    /// <summary>
    /// Compares references and returns the first matching slot, or -1 if the section is not linked.
    /// </summary>
    public int GetLinkedRoadSectionIndex(RoadAISection section)
    {
        for (int i = 0; i < m_linkedRoadSections.Length; ++i)
        {
            if (m_linkedRoadSections[i] == section)
            {
                return i;
            }
        }

        return -1;
    }
}
