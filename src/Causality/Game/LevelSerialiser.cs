/*
 * Converts a level between a LevelTileManager's contents and XML text. `Encode` writes a `level`
 * element with timeslot and camera attributes, then `floor`, `elements`, `connections` and
 * `struts` children, in that order. `Decode` parses the same layout into a LevelDataVO. It
 * rebuilds the floor tiles, links their neighbours in a second pass, creates element objects by
 * reflection from their type id, and tracks the highest element id. Floors and struts are flat
 * comma-separated lists read back in fixed-size groups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using Causality.Game.Display;
using Causality.Model.Data;
using Causality.Game.Elements;
using Causality.Model;
using UnityEngine;

namespace Causality.Game
{
    public static class LevelSerialiser
    {
        /// <summary>
        /// Written to the version attribute; Decode does not read it.
        /// </summary>
        public const string kLevelVersion = "1.0";

        public static string Encode(int timeslots, Vector2 cameraFocusPoint, float cameraOrthSize, float cameraYOffset, LevelTileManager manager)
        {
            StringBuilder xml = new StringBuilder();

            // Example header: `<level version="1.0" timeslots="4" cameraPoint="1.5,2"
            // cameraYOffset="0" cameraOrtho="10">`.
            xml.AppendFormat(CultureInfo.InvariantCulture, "<level version=\"{0}\" timeslots=\"{1}\" cameraPoint=\"{2},{3}\" cameraYOffset=\"{4}\" cameraOrtho=\"{5}\">\n", 
                kLevelVersion, timeslots, cameraFocusPoint.x, cameraFocusPoint.y, cameraYOffset, cameraOrthSize);

            // floor
            StringBuilder floors = new StringBuilder();
            for (int i = 0, l = manager.floor.Count; i < l; i++)
            {
                FloorTile floor = manager.floor[i];
                // Each tile is seven values: x, a literal 0, z, and four neighbour flags. Example:
                // a tile at (3,5) with neighbours 0 and 2 gives "3,0,5,1,0,1,0". Decode reads the
                // flags in this order as n, w, e, s.
                floors.AppendFormat("{0},{1},{2},", floor.startX, 0, floor.startZ);
                floors.AppendFormat("{0},{1},{2},{3}", floor.neighbours[0] != null ? 1 : 0, floor.neighbours[1] != null ? 1 : 0, floor.neighbours[2] != null ? 1 : 0, floor.neighbours[3] != null ? 1 : 0);
                if (i < l - 1) floors.Append(",");
            }
            xml.AppendFormat("\t<floor>{0}</floor>\n", floors.ToString());

            // elements
            xml.Append("\t<elements>\n");
            for (int i = 0, l = manager.elements.Count; i < l; i++)
            {
                ElementTile tile = manager.elements[i];
                ElementVO element = tile.vo;

                // Placeholders are out of order: `id` is the tile id, and `type` is the ElementVO
                // id that Decode uses to find the element class.
                xml.AppendFormat("\t\t<element id=\"{4}\" type=\"{0}\" position=\"{1},{2},{3}\">\n", element.id, tile.c, 0, tile.r, tile.id);
                // States are written only when the element type declares properties and the
                // element has static states.
                if (element.HasProperties && tile.element.staticStates != null)
                {
                    // static states
                    for (int j = 0, k = tile.element.staticStates.Length; j < k; j++)
                    {
                        AbstractElementState s = tile.element.staticStates[j];
                        xml.AppendFormat("\t\t\t<state slot=\"{0}\">\n", s.timeSlot);
                        
                        for (int m = 0, n = element.properties.Length; m < n; m++)
                        {
                            PropertyVO p = element.properties[m];
                            // Reads each declared property by name through reflection; a state
                            // type lacking that property makes GetProperty return null and this
                            // line throw.
                            object v = s.GetType().GetProperty(p.name).GetValue(s, null);
                            xml.AppendFormat("\t\t\t\t<{0}>{1}</{0}>\n", p.name, v);
                        }

                        xml.Append("\t\t\t</state>\n");
                    }
                }
                xml.Append("\t\t</element>\n");
            }
            xml.Append("\t</elements>\n");

            // connections
            xml.Append("\t<connections>\n");
            for (int k = 0, l = manager.connections.Count; k < l; k++)
            {
                ConnectionVO connection = manager.connections[k];

                // The body is a flat x,y list of the connection's points, parsed back by the
                // ConnectionVO constructor.
                xml.AppendFormat("\t\t<connection from=\"{0}\" to=\"{1}\" isTeleport=\"{2}\" >", connection.from, connection.to, connection.isTeleport);
                for (int i = 0, j = connection.points.Length; i < j; i++)
                {
                    Vector2 p = connection.points[i];
                    xml.AppendFormat("{0},{1}", p.x, p.y);
                    if (i < j-1) xml.Append(",");
                }
                xml.Append("</connection>\n");
            }
            xml.Append("\t</connections>\n");

            // struts
            xml.Append("\t<struts>");
            // With no struts, the inner text is just the tab before the closing tag, which
            // Decode's length check skips.
            for (int i = 0, l = manager.struts.Count; i < l; i++)
            {
                Vector2 s = manager.struts[i];
                xml.AppendFormat(CultureInfo.InvariantCulture, "{0},{1}", s.x, s.y);
                if (i < l - 1) xml.Append(",");
            }
            xml.Append("\t</struts>\n");

            xml.Append("</level>");

            return xml.ToString();
        }

        public static LevelDataVO Decode(string data)
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(data);

            // LastChild skips anything before the root, such as an XML declaration.
            XmlNode gameNode = xml.LastChild;

            // timeslots is required; the camera attributes below fall back to (0,0), 0 and 10 when
            // absent.
            int timeslots = int.Parse(gameNode.Attributes["timeslots"].InnerText);
            int maxElementID = 0;

            Vector2 cameraPoint = new Vector2(0,0);
            if (gameNode.Attributes["cameraPoint"] != null)
            {
                string[] cameraValues = gameNode.Attributes["cameraPoint"].InnerText.Split(',');
                cameraPoint.x = float.Parse(cameraValues[0], CultureInfo.InvariantCulture);
                cameraPoint.y = float.Parse(cameraValues[1], CultureInfo.InvariantCulture);
            }

            float cameraYOffset = (gameNode.Attributes["cameraYOffset"] != null) ? float.Parse(gameNode.Attributes["cameraYOffset"].InnerText, CultureInfo.InvariantCulture) : 0;
            float cameraOrthSize = (gameNode.Attributes["cameraOrtho"] != null) ? float.Parse(gameNode.Attributes["cameraOrtho"].InnerText, CultureInfo.InvariantCulture) : 10;

            FloorTileList floor = new FloorTileList();
            List<AbstractElement> elements = new List<AbstractElement>();
            List<ConnectionVO> connections = new List<ConnectionVO>();
            List<Vector2> struts = new List<Vector2>();

             // floor
            string[] floors = gameNode["floor"].InnerText.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
            // Steps in groups of seven, matching Encode; index i+1, the written 0, is skipped.
            for (int i = 0, l = floors.Length; i < l; i += 7)
            {
                int posX = int.Parse(floors[i]);
                int posZ = int.Parse(floors[i+2]);
                int n = int.Parse(floors[i+3]);
                int w = int.Parse(floors[i+4]);
                int e = int.Parse(floors[i+5]);
                int s = int.Parse(floors[i+6]);

                floor.Add(new FloorTile(posX, posZ, n, w, e, s));
            }

            // hook up connections
            for (int i = 0, l = floor.Count; i < l; i++)
            {
                FloorTile tile = floor[i];
                int col = tile.startX;
                int row = tile.startZ;

                if (tile.HasConnectionAt(Direction.Up))
                    tile.SetNeighbourAt(Direction.Up, floor.GetFloorAt(col, row+1));
                if (tile.HasConnectionAt(Direction.Down))
                    tile.SetNeighbourAt(Direction.Down, floor.GetFloorAt(col, row-1));
                if (tile.HasConnectionAt(Direction.Forward))
                    tile.SetNeighbourAt(Direction.Forward, floor.GetFloorAt(col+1, row));
                if (tile.HasConnectionAt(Direction.Back))
                    tile.SetNeighbourAt(Direction.Back, floor.GetFloorAt(col-1, row));
            }

            // elements
            XmlNode elementsNode = gameNode["elements"];
            foreach(XmlNode e in elementsNode.ChildNodes)
            {
                int id = int.Parse(e.Attributes["id"].InnerText);
                int type = int.Parse(e.Attributes["type"].InnerText);
                ElementVO elementVO = Singleton<DataController>.instance.GetElementForID(type);

                // Creates the element class that the type id maps to; the element then decodes its
                // own states from the node.
                AbstractElement element = (AbstractElement)Activator.CreateInstance(elementVO.type);
                element.Decode(elementVO, e);
                elements.Add(element);

                // Example: ids 3, 7 and 5 give a maxElementID of 7.
                maxElementID = Mathf.Max(id, maxElementID);
            }

            // connections
            XmlNode connectionsNode = gameNode["connections"];
            foreach(XmlNode c in connectionsNode.ChildNodes)
            {
                ConnectionVO connection = new ConnectionVO(c);
                connections.Add(connection);
            }

            // struts
            XmlNode strutNode = gameNode["struts"];
            // Length > 1 rejects the single tab that Encode writes for an empty list.
            if (strutNode != null && strutNode.InnerText.Length > 1)
            {
                string[] strutString = strutNode.InnerText.Split(',');
                // Reads pairs, so an odd count makes strutString[i+1] out of range.
                for (int i = 0, l = strutString.Length; i < l; i += 2)
                {
                    Vector2 s = new Vector2(float.Parse(strutString[i], CultureInfo.InvariantCulture), float.Parse(strutString[i+1], CultureInfo.InvariantCulture));
                    struts.Add(s);
                }
            }

            return new LevelDataVO(maxElementID, timeslots, cameraPoint, cameraOrthSize, cameraYOffset, floor, elements, connections, struts);
        }
    }
}
