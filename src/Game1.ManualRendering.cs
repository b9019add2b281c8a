/*
 * Lays out and draws a small XML markup page made of HEADER, P, IMG and text nodes, and also draws
 * a fixed controls help screen. renderXmlNode walks the node tree recursively. While
 * firstManualRender is true it cleans and wraps text, splits text nodes that overflow, and stores
 * each child's position in XmlNodePosCache and each node's bounds in XmlNodeBoundsCache. On every
 * call with doDraw set it then draws the children at their cached positions. getFittingSubString,
 * drawParagraph, getAlignedOriginAndPos and updateRenderedBounds provide the text measuring,
 * alignment and size accumulation that the layout relies on.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using System.Linq;
using Steamworks;
using System.Xml;
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace RoboCritters
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class Game1 : Game
    {
        /// <summary>
        /// Returns the node's total size including margins, and draws it only when doDraw is set.
        /// Calls with doDraw false are used as measuring passes: they do not insert split text
        /// nodes, overwrite text, or store bounds in the cache. Children are placed according to
        /// defaultLayout: stacked for vertical, side by side for horizontal, or wrapped into rows
        /// for inline. Each child receives the width left after this node's horizontal margins.
        /// </summary>
        Vector2 renderXmlNode(
            SpriteBatch spriteBatch,
            XmlNode node,
            Vector2 position,
            float? width = null,
            float? height = null,
            float scale = 1f,
            XmlRender_Layout layout = XmlRender_Layout.vertical,
            XmlContentAlign align = XmlContentAlign.center,
            bool doDraw = true,
            Vector2? offset = null
        )
        {
            // The offset is added only when drawing, never to cached layout positions, so a
            // different offset moves the output without invalidating XmlNodePosCache.
            offset = offset ?? Vector2.Zero;
            string tag = node.Name.ToUpper();

            //do defaults for tags and stuff
            Vector2 outDim = Vector2.Zero;

            float marginTop = 0f;
            float marginBottom = 0f;
            float marginLeft = 0f;
            float marginRight = 0f;

            // Horizontal and inline layouts put 12 pixels between children by default, and
            // vertical layouts put no gap, unless the paddingX or paddingY attributes say
            // otherwise.
            float paddingX = 12f;
            float paddingY = 0f;

            // Nodes start from the caller's layout and alignment, so untagged nodes and text
            // inherit them unless a tag default or an attribute changes them.
            XmlRender_Layout defaultLayout = layout;
            XmlContentAlign defaultAlign = align;
            XmlContentAlign defaultVAlign = XmlContentAlign.top;

            float? widthOverride = null;
            float? heightOverride = null;

            switch (tag)
            {
                case "HEADER":
                    scale = 1.2f;
                    marginBottom = 20f;
                    defaultLayout = XmlRender_Layout.inline;
                    break;
                case "P":
                    scale = 0.6f;
                    marginBottom = 30f;
                    defaultLayout = XmlRender_Layout.inline;
                    // Setting the align parameter as well means every child of a P is passed left
                    // alignment, not just the paragraph's own centring check.
                    defaultAlign = align = XmlContentAlign.left;
                    break;
                case "IMG":
                    // An image inside a paragraph or header gets no bottom margin so it sits in
                    // the line, while a standalone image is followed by a 20 pixel gap.
                    string parentTag = node.ParentNode.Name.ToUpper();
                    if (parentTag == "P" || parentTag == "HEADER")
                    {
                        marginBottom = 0f;
                    }
                    else
                    {
                        marginBottom = 20f;
                    }

                    align = defaultAlign = XmlContentAlign.left;
                    break;
            }

            string attr;
            // Attribute values are upper-cased so they match regardless of case. A missing
            // attribute or an unrecognised value leaves the tag default unchanged.
            attr = node.Attributes?["layout"]?.Value?.ToUpper();
            switch (attr)
            {
                case "VERTICAL":
                    defaultLayout = XmlRender_Layout.vertical;
                    break;
                case "HORIZONTAL":
                    defaultLayout = XmlRender_Layout.horizontal;
                    break;
                case "INLINE":
                    defaultLayout = XmlRender_Layout.inline;
                    break;
            }
            attr = node.Attributes?["align"]?.Value?.ToUpper();
            switch (attr)
            {
                case "LEFT":
                    defaultAlign = XmlContentAlign.left;
                    break;
                case "CENTRE":
                case "CENTER":
                    defaultAlign = XmlContentAlign.center;
                    break;
                case "RIGHT":
                    defaultAlign = XmlContentAlign.right;
                    break;
            }
            attr = node.Attributes?["v-align"]?.Value?.ToUpper();
            switch (attr)
            {
                case "TOP":
                    defaultVAlign = XmlContentAlign.top;
                    break;
                case "CENTRE":
                case "CENTER":
                    defaultVAlign = XmlContentAlign.center;
                    break;
                case "BOTTOM":
                    defaultVAlign = XmlContentAlign.bottom;
                    break;
            }

            //images use the node's own alignment
            if (tag == "IMG")
            {
                // Only images use defaultAlign as their own draw alignment. For other tags,
                // defaultAlign only affects the centring correction after the children are laid
                // out.
                align = defaultAlign;
            }

            //parse for out layout args

            float fVal;
            // Numbers are parsed with the invariant culture and thousands separators allowed, so
            // "1,200" reads as 1200 on any locale. Values that fail to parse are ignored.
            if (float.TryParse(node.Attributes?["paddingX"]?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fVal))
            {
                paddingX = fVal;
            }
            if (float.TryParse(node.Attributes?["paddingY"]?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fVal))
            {
                paddingY = fVal;
            }

            if (float.TryParse(node.Attributes?["marginTop"]?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fVal))
            {
                marginTop = fVal;
            }
            if (float.TryParse(node.Attributes?["marginBottom"]?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fVal))
            {
                marginBottom = fVal;
            }
            if (float.TryParse(node.Attributes?["marginLeft"]?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fVal))
            {
                marginLeft = fVal;
            }
            if (float.TryParse(node.Attributes?["marginRight"]?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fVal))
            {
                marginRight = fVal;
            }

            // A scale attribute replaces the tag default, and this scale is passed on to every
            // child.
            if (float.TryParse(node.Attributes?["scale"]?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fVal))
            {
                scale = fVal;
            }

            // Width and height overrides size images, replace the width handed to children, and
            // act as minimums for the returned size.
            if (float.TryParse(node.Attributes?["width"]?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fVal))
            {
                widthOverride = fVal;
            }
            if (float.TryParse(node.Attributes?["height"]?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fVal))
            {
                heightOverride = fVal;
            }

            //do layout and draw tag specific stuff

            outDim.Y += marginTop;
            outDim.X += marginLeft;

            switch (tag)
            {
                case "#TEXT":
                    string cleanText;
                    if (firstManualRender)
                    {
                        //remove stray characters, occasionally a null character
                        string textContents = node.InnerText?.Replace("{", "").Replace("}", "").Replace("<", "").Replace(">", "").Replace("_", "").Replace("\0", "").Replace("\t", "")
                            .Replace("\n", " ").Replace("\r", " ").Replace("  ", " ").Trim();
                        // Cleaned text still contains runs of spaces from the chained replacements
                        // (for example three spaces become two), so the regex collapses any
                        // whitespace run to a single space.
                        cleanText = textContents;
                        cleanText = Regex.Replace(cleanText, @"\s{2,}", " ");

                        XmlNode extraTextNode;
                        // When a width is known, the text is cut at the last space that still
                        // fits, and the remainder becomes a new text node.
                        if (width != null)
                        {
                            trySplitTextXmlNode(node, width.Value, out extraTextNode, out cleanText, scale, cleanText);

                            if (extraTextNode != null && doDraw)
                            {
                                // Inserting the remainder as the next sibling means it is laid out
                                // as a separate child after this one. That is how long text wraps
                                // onto further rows of an inline parent.
                                node.ParentNode.InsertAfter(extraTextNode, node);
                            }
                        }


                        if (doDraw)
                        {
                            // Overwriting the node's text with the cleaned, fitted part lets later
                            // calls use InnerText directly without cleaning it again.
                            node.InnerText = cleanText;
                        }
                    }
                    else
                    {
                        // After the first render the text has already been cleaned and split, so
                        // it is used as it stands.
                        cleanText = node.InnerText;
                    }

                    // Text is always drawn left-aligned as a single unsplit line, because wrapping
                    // is done by splitting nodes above. The width passed in therefore only bounds
                    // the alignment.
                    outDim += drawParagraph(spriteBatch, position + offset.Value, cleanText, width, null, scale, align: XmlContentAlign.left, allowSplit: false, doDraw: doDraw, doCache: false);
                    break;
                case "IMG":
                    // Braces are stripped from the href, so "{name}" and "name" look up the same
                    // key in manualImages.
                    string imgName = node.Attributes?["href"]?.Value?.Replace("{", "")?.Replace("}", "");

                    Texture2D img = null;
                    if (!string.IsNullOrWhiteSpace(imgName))
                    {
                        manualImages.TryGetValue(imgName, out img);
                    }
                    // An empty or unknown href falls back to deathIconPIC, so img is never null
                    // below.
                    img = img ?? deathIconPIC;

                    Vector2 scalar;
                    // If both sizes are given, the image is stretched to fit them exactly. If only
                    // one is given, both axes use that ratio and the aspect is kept. For example,
                    // a 200x100 image with width 100 scales by 0.5 to 100x50.
                    if (widthOverride != null && heightOverride != null)
                    {
                        scalar = new Vector2(widthOverride.Value / img.Width, heightOverride.Value / img.Height);
                    }
                    else if(widthOverride != null)
                    {
                        scalar = new Vector2(widthOverride.Value / img.Width);
                    }
                    else if (heightOverride != null)
                    {
                        scalar = new Vector2(heightOverride.Value / img.Height);
                    }
                    else
                    {
                        scalar = Vector2.One;
                    }

                    Vector2 origin, tempPos;
                    // The origin is computed from the unscaled texture width because SpriteBatch
                    // applies the origin in texture pixels before scaling.
                    getAlignedOriginAndPos(position + new Vector2(0f, outDim.Y), img.Width, width, align, out origin, out tempPos);

                    //draw image at scaled aligned position
                    if (doDraw)
                    {
                        spriteBatch.Draw(
                            img,
                            tempPos + offset.Value,
                            null,
                            Color.White,
                            0f,
                            origin,
                            scalar,
                            SpriteEffects.None,
                            0f
                            );
                    }

                    // The reported size is the scaled image size, plus any top and left margin
                    // already in outDim.
                    outDim += new Vector2(img.Width * scalar.X, img.Height * scalar.Y);
                    break;
            }

            //check for override width and height
            if (widthOverride != null)
            {
                // Replacing width here makes the override the space that children are laid out and
                // aligned within.
                width = widthOverride;
            }
            if (heightOverride != null)
            {
                height = heightOverride;
            }

            //if its the first iteration, cache the xmlnode clean text contents and positions (so the clean text isnt set the next time this function is called)
            Vector2 contentDimensions = Vector2.Zero;
            // Snapshot taken before children are added, so diff below measures only the children's
            // extent for centring.
            Vector2 outDimNoChildren = outDim;
            if (firstManualRender)
            {
                //layout all child nodes (which updates the cache)
                foreach (XmlNode child in node.ChildNodes)
                {
                    Vector2 nodePos = Vector2.Zero;

                    // In vertical layout each child goes below everything so far. In horizontal
                    // layout it goes after everything so far at the node's top. In inline layout
                    // it goes after the current row's width, at the current row's top, which is
                    // outDim.Y.
                    if (defaultLayout == XmlRender_Layout.vertical)
                    {
                        nodePos = position + new Vector2(marginLeft, outDim.Y);
                    }
                    else if (defaultLayout == XmlRender_Layout.horizontal)
                    {
                        nodePos = position + new Vector2(marginLeft + outDim.X, 0);
                    }
                    else if (defaultLayout == XmlRender_Layout.inline)
                    {
                        nodePos = position + new Vector2(marginLeft + contentDimensions.X, outDim.Y);
                    }

                    // Before placing an inline child, it is measured with doDraw false in the
                    // remaining width. If it would overflow the row, the row is closed into outDim
                    // and the child starts a new row at the left margin. With a null width, the
                    // lifted subtraction yields null and the comparison is false, so no wrapping
                    // happens.
                    if (defaultLayout == XmlRender_Layout.inline && doDraw && renderXmlNode(spriteBatch, child, nodePos, width - marginLeft - marginRight - contentDimensions.X, scale: scale, layout: layout, doDraw: false).X + contentDimensions.X > width - marginLeft - marginRight)
                    {
                        outDim = updateRenderedBounds(outDim, contentDimensions, XmlRender_Layout.vertical);
                        nodePos = position + new Vector2(marginLeft, outDim.Y);
                        contentDimensions = Vector2.Zero;
                    }

                    //cache the node's layout position
                    XmlNodePosCache[child] = nodePos;

                    //layout the node
                    Vector2 childOut = renderXmlNode(spriteBatch, child, nodePos, width - marginLeft - marginRight - contentDimensions.X, scale: scale, layout: layout, align: align, doDraw: doDraw, offset: offset);

                    // Padding is added to each child's size, so it also follows the last child.
                    if (defaultLayout == XmlRender_Layout.vertical)
                    {
                        childOut.Y += paddingY;
                    }
                    else if (defaultLayout == XmlRender_Layout.horizontal)
                    {
                        childOut.X += paddingX;
                    }

                    // Inline children grow the current row sideways, with their height taken as
                    // the row's maximum. The row is added to outDim only when it wraps or when the
                    // node finishes.
                    if (defaultLayout == XmlRender_Layout.inline)
                    {
                        childOut += new Vector2(paddingX, paddingY);
                        contentDimensions = updateRenderedBounds(contentDimensions, childOut, XmlRender_Layout.horizontal);
                    }
                    else
                    {
                        outDim = updateRenderedBounds(outDim, childOut, defaultLayout);
                    }
                }

                //do alignment sub function here, minus is where the contents exceed the allocated size for the alignment. Default is always 0
                Vector2 alignOffsetCorrection = Vector2.Zero;
                // The centring shift is half the unused space. For example, width 400 with 300 of
                // children gives 50. Children wider than the space give a negative shift.
                Vector2 diff = outDim - outDimNoChildren;
                if (defaultAlign == XmlContentAlign.center && defaultLayout == XmlRender_Layout.horizontal && width != null)
                {
                    alignOffsetCorrection += new Vector2((width.Value - diff.X) / 2, 0);
                }
                if (defaultVAlign == XmlContentAlign.center && height != null)
                {
                    alignOffsetCorrection += new Vector2(0, (height.Value - diff.Y) / 2);
                }

                //correct node positions
                if (alignOffsetCorrection != Vector2.Zero)
                {
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        Vector2 oldPos;
                        // The shift is applied to cached positions only, so it takes effect the
                        // next time the children are drawn from the cache.
                        if (XmlNodePosCache.TryGetValue(child, out oldPos))
                        {
                            XmlNodePosCache[child] = oldPos + alignOffsetCorrection;
                        }
                    }
                }
            }

            //draw all the child nodes with the cached position
            if (doDraw)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    Vector2 cachePos;
                    if (XmlNodePosCache.TryGetValue(child, out cachePos))
                    {
                        // The child is drawn at its cached position. This call omits doDraw, so
                        // the default of true applies.
                        renderXmlNode(spriteBatch, child, cachePos, width: width - marginLeft - marginRight, scale: scale, layout: layout, align: align, offset: offset);
                    }
                }
            }

            //finialize bounds
            if (defaultLayout == XmlRender_Layout.inline)
            {
                // The last inline row has not yet been closed, so it is stacked under the earlier
                // rows here.
                outDim = updateRenderedBounds(outDim, contentDimensions, XmlRender_Layout.vertical);
            }
            outDim.X += marginRight;
            outDim.Y += marginBottom;

            // Overrides set a minimum size. Content larger than the override still reports its
            // real size.
            if (widthOverride != null && widthOverride.Value > outDim.X)
            {
                outDim.X = widthOverride.Value;
            }
            if (heightOverride != null && heightOverride.Value > outDim.Y)
            {
                outDim.Y = heightOverride.Value;
            }

            //cache bounds
            Vector2 cachedOut;
            // Once a node's bounds are cached, that stored value is returned instead of the newly
            // computed one. Bounds are stored only by drawing calls.
            if (XmlNodeBoundsCache.TryGetValue(node, out cachedOut))
            {
                return cachedOut;
            }
            else
            {
                //cache
                if (doDraw)
                {
                    XmlNodeBoundsCache[node] = outDim;
                }
                return outDim;
            }
        }

        /// <summary>
        /// Cleans and trims the xmlnode to fit the given width
        /// </summary>
        Vector2 trySplitTextXmlNode(XmlNode node, float width, out XmlNode outNode, out string newText, float scale = 1f, string cleanText = null)
        {
            // Callers can pass already-cleaned text to split instead of the node's raw InnerText.
            string workingStr = cleanText == null ? node.InnerText : cleanText;

            string subStr;
            Vector2 dimensions = getFittingSubString(workingStr, width, out subStr, scale);

            // The remainder starts at the end of the fitted part, so it keeps the leading space
            // where the cut was made. That space is trimmed when the new node is cleaned.
            newText = subStr;
            //create the technically unlinked node with the remaining text
            outNode = (workingStr != subStr) ? node.OwnerDocument.CreateTextNode(workingStr.Substring(subStr.Length)) : null;
            return dimensions;
        }

        /// <summary>
        /// Tries to make a substring of the given string that fits into the given width
        /// </summary>
        /// <returns>Returns the measured string bounds</returns>
        Vector2 getFittingSubString(string str, float width, out string outStr, float scale = 1f)
        {
            // Holds the previous, longer candidate so it can be restored if trimming removes
            // everything.
            string cachedStr = str;
            Vector2 dimensions = cartoonFONT.MeasureString(str);
            // Whole words are dropped from the end until the scaled width fits. For example, "one
            // two three" that fits only up to "one two" returns "one two". A single word too long
            // for the width has no space to cut at, so it is returned whole and overflows.
            while (dimensions.X * scale > width)
            {
                if (str.Contains(' '))
                {
                    cachedStr = str;
                    str = str.Substring(0, str.LastIndexOf(' '));
                    dimensions = cartoonFONT.MeasureString(str);
                }
                else
                {
                    break;
                }
            }
            // An empty result happens when the only remaining space was the first character. The
            // last non-empty candidate is used instead.
            if (str.Length == 0)
            {
                str = cachedStr;
                dimensions = cartoonFONT.MeasureString(str);
            }

            outStr = str;
            // MeasureString gives unscaled size, so the result is scaled to match the width test.
            return dimensions * scale;
        }

        Vector2 drawParagraph(SpriteBatch spriteBatch, Vector2 position, string text, float? width, float? height, float scale = 1f, Color? color = null, float padding = 5f, XmlContentAlign align = XmlContentAlign.center, bool allowSplit = true, bool doDraw = true, bool doCache = true)
        {
            Vector2 dim = Vector2.Zero;

            // Empty text returns a zero size and draws nothing.
            if (text.Length > 0)
            {
                Vector2 strDim = Vector2.Zero;
                if (allowSplit)
                {
                    // Each pass takes the rest of the text from i and draws the longest leading
                    // run of words that fits as one line.
                    for (int i = 0; i < text.Length; i += 0/*increment handled at end of loop*/)
                    {
                        string str = text.Substring(i);
                        string cachedStr = str;
                        // A null width makes the comparison false, so the whole remaining text is
                        // drawn as one line.
                        while ((strDim = cartoonFONT.MeasureString(str)).X * scale > width && str.Contains(' '))
                        {
                            cachedStr = str;
                            //cache before shortening so it always ends on a word, not cleaved
                            str = str.Substring(0, str.LastIndexOf(" "));
                        }
                        // Trimming can end at an empty string when the remainder begins with a
                        // space. The previous candidate is used instead, even though it is wider
                        // than the width.
                        if (str.Length == 0)
                        {
                            str = cachedStr;
                            strDim = cartoonFONT.MeasureString(str);
                        }
                        if (doDraw)
                        {
                            //draw aligned
                            Vector2 origin, tempPos;
                            getAlignedOriginAndPos(position + new Vector2(0f, dim.Y), strDim.X, width, align, out origin, out tempPos);

                            spriteBatch.DrawOutlinedString(cartoonFONT, str, tempPos, color ?? Color.White, 0f, origin, scale, SpriteEffects.None, 0f, null, 1.5f, false, doCache);
                        }
                        // Padding is added before scaling, so line spacing shrinks with scale. For
                        // example, 5 at scale 0.6 gives 3 pixels.
                        strDim.Y += padding;
                        // The extra 1 skips the space the line was broken at.
                        i += (str.Length + 1);
                        dim = updateRenderedBounds(dim, strDim * scale, XmlRender_Layout.vertical);
                    }
                }
                else
                {
                    // The unsplit path adds no line padding, unlike the split path above.
                    strDim = cartoonFONT.MeasureString(text);

                    if (doDraw)
                    {
                        //no need to split, draw aligned
                        Vector2 origin, tempPos;
                        getAlignedOriginAndPos(position + new Vector2(0f, dim.Y), strDim.X, width, align, out origin, out tempPos);

                        spriteBatch.DrawOutlinedString(cartoonFONT, text, tempPos, color ?? Color.White, 0f, origin, scale, SpriteEffects.None, 0f, null, 1.5f, false, doCache);
                    }

                    dim = updateRenderedBounds(dim, strDim * scale, XmlRender_Layout.vertical);
                }
            }
            return dim;
        }

        /// <summary>
        /// Works out the drawing origin and position so content of contentWidth sits left, centred
        /// or right within allowedWidth starting at position.X. The origin is in the same units as
        /// contentWidth.
        /// </summary>
        void getAlignedOriginAndPos(Vector2 position, float contentWidth, float? allowedWidth, XmlContentAlign align, out Vector2 originOut, out Vector2 posOut)
        {
            switch (align)
            {
                // The right option anchors the content's right edge, and the centre option anchors
                // its midpoint. Any other value, including top and bottom, anchors the left edge.
                case XmlContentAlign.right:
                    originOut = new Vector2(contentWidth, 0f);
                    break;
                case XmlContentAlign.center:
                    originOut = new Vector2(contentWidth / 2, 0f);
                    break;
                default:
                    originOut = Vector2.Zero;
                    break;
            }

            switch (align)
            {
                // For example, centring with position.X 100 and allowedWidth 400 puts the anchor
                // at 300, with the content's midpoint there. A null allowedWidth anchors at
                // position itself.
                case XmlContentAlign.right:
                    posOut = new Vector2(position.X + (allowedWidth ?? 0f), position.Y);
                    break;
                case XmlContentAlign.center:
                    posOut = new Vector2(position.X + (allowedWidth == null ? 0f : allowedWidth.Value / 2), position.Y);
                    break;
                default:
                    posOut = position;
                    break;
            }
        }

        /// <summary>
        /// Updates the given bounds with the new bounds, in the given layout direction
        /// </summary>
        Vector2 updateRenderedBounds(Vector2 bounds, Vector2 newBounds, XmlRender_Layout layout)
        {
            // Vertical stacking sums the heights and keeps the wider width, so (100,20) and
            // (80,30) give (100,50). Horizontal stacking sums the widths and keeps the taller
            // height. Inline ignores the new size.
            if (layout == XmlRender_Layout.vertical)
            {
                return new Vector2(Math.Max(bounds.X, newBounds.X), bounds.Y + newBounds.Y);
            }
            else if (layout == XmlRender_Layout.horizontal)
            {
                return new Vector2(bounds.X + newBounds.X, Math.Max(bounds.Y, newBounds.Y));
            }
            else
            {
                return bounds;
            }
        }

        /// <summary>
        /// Draws the controls screen on a fixed 1600x900 canvas. Every element is at a hard-coded
        /// position.
        /// </summary>
        void drawHelpScreen()
        {
            // Most coordinates below are written as base values multiplied by this factor.
            float SCALE_TO_VANILLA = 1.171875f;

            if (videoTexture != null)
            {
                // When a video frame exists, it fills the screen and a tinted overlay dims it
                // before the menu background is drawn.
                spriteBatch.Draw(videoTexture, new Rectangle(0, 0, 1600, 900), Color.White);
                spriteBatch.Draw(nukeFlashPIC, new Rectangle(0, 0, 1600, 900), videoGrayOverlayColor);
            }
            drawMenuBackground(spriteBatch);

            //draw explicitly scaled text
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.HEADER_CONTROLS), new Vector2(1600 / 2, 75 * SCALE_TO_VANILLA), Color.White, 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.HEADER_CONTROLS)) / 2f, 1.5f, outlineWidth: 1.5f);


            spriteBatch.Draw(controllersPIC, new Vector2(1600 / 2, 450), null, Color.White, 0f, new Vector2(controllersPIC.Width / 2, controllersPIC.Height / 2), SCALE_TO_VANILLA, SpriteEffects.None, 0f);

            // Despite the names, rightBound lies left of centre, at about 452, and is where the
            // right-justified labels end. leftBound lies right of centre, at about 1148, and is
            // where the left-justified labels start.
            float rightBound = 1600 / 2 - 3 * 99 * SCALE_TO_VANILLA;
            float leftBound = 1600 / 2 + 3 * 99 * SCALE_TO_VANILLA;

            // The labels on the left side are right-justified so they end at rightBound, next to
            // the controller image.
            drawStrJustify(spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_JETPACK), new Vector2(rightBound, 186 * SCALE_TO_VANILLA), .4f, Game1.Text_Justification.RIGHT);
            drawStrJustify(spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_HOP), new Vector2(rightBound, 250 * SCALE_TO_VANILLA), .4f, Game1.Text_Justification.RIGHT);
            drawStrJustify(spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_CHANGEWEAP), new Vector2(rightBound, 323 * SCALE_TO_VANILLA), .4f, Game1.Text_Justification.RIGHT);
            drawStrJustify(spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_MOVEMENT), new Vector2(rightBound, 462 * SCALE_TO_VANILLA), .4f, Game1.Text_Justification.RIGHT);
            drawStrJustify(spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_ACCUAIM), new Vector2(rightBound, 499 * SCALE_TO_VANILLA), .4f, Game1.Text_Justification.RIGHT);
            drawStrJustify(spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_TAUNT), new Vector2(rightBound, 537 * SCALE_TO_VANILLA), .4f, Game1.Text_Justification.RIGHT);
            drawStrJustify(spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_LAMENT), new Vector2(rightBound, 574 * SCALE_TO_VANILLA), .4f, Game1.Text_Justification.RIGHT);

            drawStrJustify(spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_SHOOT), new Vector2(leftBound, 187 * SCALE_TO_VANILLA), .4f, Game1.Text_Justification.LEFT);
            drawStrJustify(spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_DASH), new Vector2(leftBound, 250 * SCALE_TO_VANILLA), .4f, Game1.Text_Justification.LEFT);
            drawStrJustify(spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_PAUSE), new Vector2(leftBound, 324 * SCALE_TO_VANILLA), .4f, Game1.Text_Justification.LEFT);
            drawStrJustify(spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_EMP), new Vector2(leftBound, 435 * SCALE_TO_VANILLA), .4f, Game1.Text_Justification.LEFT);
            drawStrJustify(spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_SHIELD), new Vector2(leftBound, 467 * SCALE_TO_VANILLA), .4f, Game1.Text_Justification.LEFT);
            drawStrJustify(spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_SHOCKWAVE), new Vector2(leftBound, 498 * SCALE_TO_VANILLA), .4f, Game1.Text_Justification.LEFT);
            drawStrJustify(spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_MEGAHOP), new Vector2(leftBound, 528 * SCALE_TO_VANILLA), .4f, Game1.Text_Justification.LEFT);
            drawStrJustify(spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_AIMING), new Vector2(leftBound, 558 * SCALE_TO_VANILLA), .4f, Game1.Text_Justification.LEFT);

            // The self destruct label is the one label placed between the two columns.
            drawStrJustify(spriteBatch, Translator.theTranslator.get(LangPhrase.CONTROLS_SELFDESTRUCT), new Vector2(1600 / 2 - 196 * SCALE_TO_VANILLA, 403 * SCALE_TO_VANILLA), .4f, Game1.Text_Justification.LEFT);

            // The back prompt is centred on its own measured size, with the B button icon drawn
            // beneath it.
            spriteBatch.DrawOutlinedString(cartoonFONT, Translator.theTranslator.get(LangPhrase.MENU_BACK), new Vector2(162 * SCALE_TO_VANILLA, 675 * SCALE_TO_VANILLA), new Color(190, 190, 190), 0f, cartoonFONT.MeasureString(Translator.theTranslator.get(LangPhrase.MENU_BACK)) / 2f, 0.75f, outlineWidth: 1.5f);
            spriteBatch.Draw(buttonBPIC, new Vector2(162 * SCALE_TO_VANILLA, 725 * SCALE_TO_VANILLA), null, Color.White, 0f, new Vector2(buttonBPIC.Width / 2, buttonBPIC.Height / 2), 0.85f, SpriteEffects.None, 0f);
        }
    }
}
