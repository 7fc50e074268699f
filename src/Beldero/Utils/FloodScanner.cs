/*
 * Fills a connected region of a grid scanline by scanline, starting at a seed cell. It grows
 * horizontal runs of cells for which evaluate returns true and spreads them to neighbouring rows
 * within inclusive bounds. Work alternates between passes toward +y and -y. Each pass reads spans
 * in row order from a stream that merges child spans queued for rows ahead with spans parked by
 * the previous pass, and it parks any run overhanging its parent by two or more cells for the
 * opposite direction. There is no visited set, so whatever evaluate does with a cell is the only
 * record that the cell was reached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beldero.Utils
{
    public static class FloodScanner
    {
        /// <summary>
        /// Nothing is returned. A true result from evaluate makes the cell part of a run, and a
        /// seed outside the bounds returns before evaluate is called at all.
        /// </summary>
        public static void FloodScan(int sx, int sy,
            int xMin, int yMin, int xMax, int yMax,
            Func<int, int, bool> evaluate)
        {
            if (sx < xMin | sx > xMax | sy < yMin | sy > yMax)
                return;

            if (!evaluate(sx, sy))
                return;

            // Queue of spans for rows ahead in the current direction, each holding a parent run's
            // x extent on the next row. Children are appended only after their own row is read,
            // which keeps the queue in row order, and the queue is also the forward input of the
            // merge stream.
            LinkedList<Span> lines = new LinkedList<Span>();

            // Each group holds per-row lists of parked spans. A pass drains one group and fills
            // the other, adding new lists at the front so that the reverse pass, which walks rows
            // the other way, finds them already in its order.
            LinkedList<LinkedList<Span>> stacks_fwd = new LinkedList<LinkedList<Span>>();
            LinkedList<LinkedList<Span>> stacks_bwd = new LinkedList<LinkedList<Span>>();

            Span span = new Span(sx, sx, sy);
            // flood source pixel on current scan line
            for (int i = sx - 1; i >= xMin; i--)
            {
                if (!evaluate(i, span.y)) break;
                span.x0 = i;
            }
            for (int i = sx + 1; i <= xMax; i++)
            {
                if (!evaluate(i, span.y)) break;
                span.x1 = i;
            }
            // prepare on following scan lines
            int dy = 1; // +1/-1
            // The first pass runs towards +y. The row on the other side of the seed is parked for
            // the reverse pass. Rows outside the bounds are neither queued nor parked.
            if (span.y + dy <= yMax)
                lines.AddLast(new Span(span.x0, span.x1, span.y + dy));
            LinkedList<Span> spans_skipped = new LinkedList<Span>();
            if (span.y - dy >= yMin)
            {
                spans_skipped.AddLast(new Span(span.x0, span.x1, span.y - dy));
                (dy < 0 ? stacks_fwd : stacks_bwd).AddFirst(spans_skipped);
            }

            // process per line
            while (true)
            {
                // group1 is read in this pass and group2 collects work for the next pass; the two
                // swap roles each time dy flips.
                bool down = dy < 0;
                LinkedList<LinkedList<Span>> group1 = down ? stacks_bwd : stacks_fwd;
                LinkedList<LinkedList<Span>> group2 = down ? stacks_fwd : stacks_bwd;

                FwdBwdSorter stream = new FwdBwdSorter(lines, group1, xMax + 1, down);
                // This is the row just past the bounds in this direction; children aimed at it are
                // dropped instead of queued.
                int dy_limit = down ? yMin - 1 : yMax + 1;
                spans_skipped = null;

                int prev_y = -1;

                // Each span is either a parent's extent laid onto this row or a parked span. stop
                // is the x0 of the next span on the same row, or xMax + 1, so a run never scans
                // into a span still to come.
                while (stream.Move(ref span, out int stop))
                {
                    if (prev_y != span.y) {
                        spans_skipped = null;
                        prev_y = span.y;
                    }
                    bool eval = evaluate(span.x0, span.y);

                    int x_start = -1;
                    int x_end = -1;
                    if (eval)
                    {
                        // The previous run ended at a stop that is this span's start. For example,
                        // a child queued as [2,6] and this span starting at 7 mean that cells 2..7
                        // are one run, so the queued child is removed and the run is extended
                        // instead.
                        if (lines.Last != null && lines.Last.Value.x1 == span.x0 - 1)
                        {
                            x_start = lines.Last.Value.x0;
                            x_end = span.x0;
                            lines.RemoveLast();
                        }
                        else
                        {
                            x_start = x_end = span.x0;

                            for (int x = span.x0 - 1; x >= xMin; x--)
                            {
                                if (!evaluate(x, span.y)) break;
                                x_start = x;
                            }

                            // The parent run on row y - dy was maximal, so its cell at x0 - 1
                            // already failed; only cells from x0 - 2 leftward are unseen there.
                            // For example, span [5,9] whose run grows left to 2 parks [2,3].
                            if (x_start < span.x0 - 1)
                            {
                                if (spans_skipped == null)
                                {
                                    spans_skipped = new LinkedList<Span>();
                                    group2.AddFirst(spans_skipped);
                                }
                                Span newskip = new Span(x_start, span.x0 - 2, span.y - dy);
                                spans_skipped.AddLast(newskip);
                                // start begin is there but we issue new scan at the end
                                // x0..xm[skip]..x1
                            }
                        }
                    }

                    // A single-cell span that failed has nothing left to scan, but a wider one may
                    // still start runs after x0.
                    if (eval | span.x1 > span.x0)
                    {
                        for (int x = span.x0 + 1; x <= stop; x++) // stop is either x1 or x0 of stopper span
                        {
                            // Reaching stop ends the run even if that cell would pass, because the
                            // next span starts there and rejoins the run through the lines.Last
                            // check.
                            if (x < stop && evaluate(x, span.y)) // evaluate x
                            {
                                if (x_start < 0) x_start = x;
                                x_end = x;
                            }
                            else
                            {
                                if (x_end >= 0)
                                {
                                    // x0...t[skip]x1
                                    // x1..n..[skip].x2 // cache 2 and scan again later
                                    if (span.y + dy != dy_limit)
                                        lines.AddLast(new Span(x_start, x_end, span.y + dy));
                                    // The same rule applies on the right: span [5,9] with a run
                                    // reaching 13 parks [11,13].
                                    if (x_end > span.x1 + 1)
                                    {
                                        if (spans_skipped == null)
                                        {
                                            spans_skipped = new LinkedList<Span>();
                                            group2.AddFirst(spans_skipped);
                                        }
                                        Span newskip = new Span(span.x1 + 2, x_end, span.y - dy);
                                        spans_skipped.AddLast(newskip);
                                    }
                                }
                                x_start = -1;
                                x_end = -1;
                                // Past x1 a new run would touch no cell of the parent, so scanning
                                // ends once the run ending there has been flushed.
                                if (x >= span.x1) break; // outside of span is not needed
                            }
                        }
                    }
                }

                // The stream has already emptied lines and group1, so if this pass parked nothing
                // the fill is complete.
                if (group2.First == null) break;
                
                dy = -dy; // flip
            }
        }
        
        private struct Span
        {
            public int x0, x1;
            public int y;

            public Span(int x0, int x1, int y)
            {
                this.x0 = x0;
                this.x1 = x1;
                this.y = y;
            }

            /// <summary>
            /// Returns true when s0 is processed no later than s1: rows are ordered by ascending y,
            /// or descending when inv is set, and by x0 within a row.
            /// </summary>
            public static bool LEq(Span s0, Span s1, bool inv)
            {
                if (s0.y < s1.y) return !inv;
                if (s1.y < s0.y) return inv;
                return (s0.x0 <= s1.x0);
            }
            public override string ToString()
            {
                return $"[{x0},{x1},{y}]";
            }
        }

        /// <summary>
        /// fwd is the child queue, lines is the group of parked per-row lists, and bwd is the list
        /// from that group now being read.
        /// </summary>
        private struct FwdBwdSorter
        {
            public LinkedList<Span> fwd;
            public LinkedList<Span> bwd;
            public LinkedList<LinkedList<Span>> lines;
            public int max_stop;
            public bool inv;

            public FwdBwdSorter(LinkedList<Span> fwd, LinkedList<LinkedList<Span>> lines, int max_stop, bool inv)
            {
                this.fwd = fwd;
                this.lines = lines;
                this.max_stop = max_stop;
                this.inv = inv;
                this.bwd = lines.First != null ? lines.First.Value : null;
            }

            /// <summary>
            /// Removes the earlier of the two heads into span. stop is set to the x0 of whichever
            /// span will follow if it is on the same row, and to max_stop otherwise. Returns false
            /// only when both sources are empty.
            /// </summary>
            public bool Move(ref Span span, out int stop)
            {
                LinkedListNode<Span> n0 = fwd.First;
                LinkedListNode<Span> n1 = bwd != null ? bwd.First : null;
                if (n1 == null)
                {
                    if (n0 == null)
                    {
                        stop = -1;
                        return false;
                    }
                    span = n0.Value;
                    var follow = n0.Next;
                    if (follow != null && follow.Value.y == span.y)
                        stop = follow.Value.x0;
                    else
                        stop = max_stop;

                    fwd.RemoveFirst();
                }
                else if (n0 == null)
                {
                    span = n1.Value;
                    var follow = n1.Next;
                    if (follow != null && follow.Value.y == span.y)
                        stop = follow.Value.x0;
                    else
                        stop = max_stop;

                    bwd.RemoveFirst();
                    // When the current parked list runs dry, the next list becomes bwd and the
                    // spent one is dropped from the group.
                    if (bwd.First == null) { bwd = lines.First.Next != null ? lines.First.Next.Value : null; lines.RemoveFirst(); }
                }
                else
                {
                    if (Span.LEq(n0.Value, n1.Value, inv))
                    {
                        span = n0.Value;
                        var follow = n0.Next;
                        if (follow != null && Span.LEq(follow.Value, n1.Value, inv))
                        {
                            if (follow.Value.y == span.y)
                                stop = follow.Value.x0;
                            else
                                stop = max_stop;
                        }
                        else if (n1.Value.y == span.y) stop = n1.Value.x0;
                        else stop = max_stop;

                        fwd.RemoveFirst();
                    }
                    else
                    {
                        span = n1.Value;
                        var follow = n1.Next;
                        if (follow != null && Span.LEq(follow.Value, n0.Value, inv))
                        {
                            if (follow.Value.y == span.y)
                                stop = follow.Value.x0;
                            else
                                stop = max_stop;
                        }
                        else if (n0.Value.y == span.y) stop = n0.Value.x0;
                        else stop = max_stop;

                        bwd.RemoveFirst();
                        if (bwd.First == null) { bwd = lines.First.Next != null ? lines.First.Next.Value : null; lines.RemoveFirst(); }
                    }
                }

                return true;
            }
        }
    }
}
