/*
 * Saves and loads an estimation workspace as one binary file, written with BinaryWriter and read
 * back with BinaryReader. The file holds a header (marker, format version, system count), both
 * systems' names and lock flags, each system as JSON followed by its checksum, the matching flags
 * and estimation type, both input coordinate lists, five column flags, and the matched pairs as
 * index references. LoadEstimationWorkspace reads the fields in exactly the order
 * SaveEstimationWorkspace writes them. It stops with false on a wrong marker or system count, on
 * JSON whose $type names fall outside the accepted types, or on a checksum mismatch. It then hands
 * the rebuilt data to the match view and the result view.
 */
using GTransCLR;
using GTransCLR.DomainModelMarshaling;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.ComponentModel;
using System.Linq;

namespace GTransGUI.ViewModel
{
    public class EstimationUtilities
    {
        /// <summary>
        /// First int of the file; loading refuses any other value.
        /// </summary>
        private const int VERSION1 = 4223;
        /// <summary>
        /// Format version; from 2.0 on, a container name precedes each input coordinate list.
        /// </summary>
        private const double VERSION2 = 2.0;
        /// <summary>
        /// Written after the version; loading refuses any other count.
        /// </summary>
        private const int NR_COORDINATE_SYSTEMS = 2;

        /// <summary>
        /// Both systems are checked before the file is created: a non-empty stored checksum that
        /// differs from the computed one returns false. Any exception while writing also returns
        /// false.
        /// </summary>
        public static bool SaveEstimationWorkspace(string filename, EstimationMatchCoordinatesViewModel matchCoordinates, EstimationResultControlViewModel resultControl)
        {
            BinaryWriter bw = null;
            try
            {
                string fromChecksumCalculated = ConvertFromManaged.CalculateChecksum(matchCoordinates.FromCoordinateSystem);
                if (!string.IsNullOrEmpty(matchCoordinates.FromCoordinateSystem.Checksum) && fromChecksumCalculated != matchCoordinates.FromCoordinateSystem.Checksum)
                    return false;
                string toChecksumCalculated = ConvertFromManaged.CalculateChecksum(matchCoordinates.ToCoordinateSystem);
                if (!string.IsNullOrEmpty(matchCoordinates.ToCoordinateSystem.Checksum) && toChecksumCalculated != matchCoordinates.ToCoordinateSystem.Checksum)
                    return false;

                FileStream fs = new FileStream(filename, FileMode.Create);
                bw = new BinaryWriter(fs);
                bw.Write(VERSION1);
                bw.Write(VERSION2);
                bw.Write(NR_COORDINATE_SYSTEMS);

                string fromName = matchCoordinates.FromCoordinateSystem.Name;
                string toName = matchCoordinates.ToCoordinateSystem.Name;

                bw.Write(fromName);
                bw.Write(toName);
                
                bool fromLocked = matchCoordinates.FromCoordinateSystem.IsLocked;
                bool toLocked = matchCoordinates.ToCoordinateSystem.IsLocked;
                bw.Write(fromLocked);
                bw.Write(toLocked);

                // Both systems are deep-copied through a temporary conversion, and the copies are
                // serialized; TypeNameHandling.Auto adds $type entries where runtime and declared
                // types differ, which the loader needs to rebuild them.
                CoordinateConversion pair = new CoordinateConversion("temp", "", "", false, null, new Uuid(0L, 0L)) { FromCoordinateSystem = matchCoordinates.FromCoordinateSystem, ToCoordinateSystem = matchCoordinates.ToCoordinateSystem}.DeepCopy(false);
                string fromCoordinateSystemJSON = JsonConvert.SerializeObject(pair.FromCoordinateSystem, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto });
                bw.Write(fromCoordinateSystemJSON);
                // The computed checksum is written even when the stored one was empty, so loading
                // can always verify it.
                bw.Write(fromChecksumCalculated);

                string toCoordinateSystemJSON = JsonConvert.SerializeObject(pair.ToCoordinateSystem, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto });
                bw.Write(toCoordinateSystemJSON);
                bw.Write(toChecksumCalculated);


                // Input coordinates from matchCoordinates view
                bw.Write(matchCoordinates.FromCoordinates.Length);
                bw.Write(matchCoordinates.ToCoordinates.Length);
                // The id and index matching flags are read back in this order.
                bw.Write(matchCoordinates.IdMatching);
                bw.Write(matchCoordinates.IndexMatching);


                // Stored as the enum member's name, which loading parses back with Enum.Parse.
                bw.Write(resultControl.EstimationType.ToString());

                // Container name
                bw.Write(matchCoordinates.FromContainerName);
                WriteInputCoordinates(bw, matchCoordinates.FromCoordinates);

                bw.Write(matchCoordinates.ToContainerName);
                WriteInputCoordinates(bw, matchCoordinates.ToCoordinates);

                // Other informations from resultControl
                bw.Write(resultControl.ShowNameColumn);
                bw.Write(resultControl.ShowVxColumn);
                bw.Write(resultControl.ShowVyColumn);
                bw.Write(resultControl.ShowResidualColumn);
                bw.Write(resultControl.ShowStdUncertaintyColumn);
                // The count precedes the records, so loading can size the array before reading
                // them.
                bw.Write(resultControl.ResultCoordinates.Length);
                WriteResultCoordinates(bw, resultControl.ResultCoordinates);

                bw.Close();
            }
            catch (IOException)
            {
                if (bw != null)
                    bw.Close();

                return false;
            }
            catch (Exception)
            {
                if (bw != null)
                    bw.Close();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Each point takes a bool, a length-prefixed string and two doubles; the caller writes the
        /// count beforehand.
        /// </summary>
        private static void WriteInputCoordinates(BinaryWriter bw, InputCoordinate[] coords)
        {
            foreach(var coord in coords)
            {
                bw.Write(coord.Used);
                // Points of a container without ids have a null id, which BinaryWriter refuses.
                bw.Write(coord.Id ?? string.Empty);
                bw.Write(coord.X);
                bw.Write(coord.Y);
            }
        }

        /// <summary>
        /// A pair stores its endpoints' Index values, which loading uses as array positions in the
        /// two input lists, followed by its name.
        /// </summary>
        private static void WriteResultCoordinates(BinaryWriter bw, ResultCoordinate[] coords)
        {
            foreach(var coord in coords)
            {
                bw.Write(coord.Used);
                bw.Write(coord.FromCoordinate.Index);
                bw.Write(coord.ToCoordinate.Index);
                bw.Write(coord.Name);
            }
        }
    

        /// <summary>
        /// The array's length decides how many records are read; its existing entries are only
        /// counted and replaced. Each new point gets Index equal to its position, which is what the
        /// stored pairs refer to.
        /// </summary>
        private static void ReadInputCoordinates(IGTServiceProvider serviceProvider, CoordinateSystem coordinateSystem, BinaryReader br, InputCoordinate[] coords)
        {
            int i = 0;

            foreach(var existing in coords)
            {
                bool used = br.ReadBoolean();
                string id = br.ReadString();
                double x = br.ReadDouble();
                double y = br.ReadDouble();

                InputCoordinate coord = new InputCoordinate(serviceProvider, coordinateSystem, true) { X = x, Y = y, Id = id, Index = i, Used = used };
                coords[i] = coord;
                i++;
            }
        }

        /// <summary>
        /// Endpoints are looked up by the stored indices, and shallow copies go into each pair. The
        /// result is true whenever the loop finishes.
        /// </summary>
        private static bool ReadResultCoordinates(BinaryReader br, ResultCoordinate[] resultCoordinates, InputCoordinate[] fromCoords, InputCoordinate[] toCoords)
        {
            for(int i = 0; i < resultCoordinates.Length; i++)
            {
                bool used = br.ReadBoolean();
                int fromIndex = br.ReadInt32();
                int toIndex = br.ReadInt32();
                var fromCoord = fromCoords[fromIndex];
                var toCoord = toCoords[toIndex];
                string name = br.ReadString();
                ResultCoordinate resultCoordinate = new ResultCoordinate() { Used = used, FromCoordinate = fromCoord.ShallowCopy(), ToCoordinate = toCoord.ShallowCopy(), Name = name, Index = i};
                resultCoordinates[i] = resultCoordinate;
            }

            return true;
        }


        /// <summary>
        /// Passes a scalar root and JSON without any $type property. Otherwise every $type property
        /// at any depth must be a string naming a type that Type.GetType resolves and IsModelType
        /// accepts.
        /// </summary>
        private static bool HasOnlyModelTypes(string json)
        {
            var root = JToken.Parse(json) as JContainer;
            if (root == null)
                return true;

            return root.Descendants().OfType<JProperty>()
                .Where(p => p.Name == "$type")
                .All(p => p.Value.Type == JTokenType.String && IsModelType(Type.GetType((string)p.Value, false)));
        }

        /// <summary>
        /// Arrays are judged by their element type. Generic types must come from the core library
        /// or the model assembly, with every type argument accepted too. Other types pass only if
        /// primitive, string or defined in the model assembly, so an unresolved name (null) or a
        /// type from any other assembly fails.
        /// </summary>
        private static bool IsModelType(Type type)
        {
            if (type == null)
                return false;
            if (type.IsArray)
                return IsModelType(type.GetElementType());
            if (type.IsGenericType)
                return (type.Assembly == typeof(object).Assembly || type.Assembly == typeof(CoordinateSystem).Assembly)
                    && type.GetGenericArguments().All(IsModelType);
            return type.IsPrimitive || type == typeof(string) || type.Assembly == typeof(CoordinateSystem).Assembly;
        }

        /// <summary>
        /// Only the match view is emptied; the result view is left as is.
        /// </summary>
        public static bool ClearEstimationWorkspace(EstimationMatchCoordinatesViewModel matchCoordinates, EstimationResultControlViewModel resultControl)
        {
            matchCoordinates.ClearCoordinates();
            return true;
        }

        public static bool LoadEstimationWorkspace(IGTServiceProvider serviceProvider, string filename, EstimationMatchCoordinatesViewModel matchCoordinates, EstimationResultControlViewModel resultControl)
        {
            FileStream fs = new FileStream(filename, FileMode.Open);
            BinaryReader br = new BinaryReader(fs);

            var versionFlag = br.ReadInt32();
            if (versionFlag != VERSION1)
            {
                br.Close();
                return false;
            }

            var version = br.ReadDouble();

            // The system count follows the version; the version itself is kept for the
            // container-name checks below.
            if(br.ReadInt32() != NR_COORDINATE_SYSTEMS)
            {
                br.Close();
                return false;
            }

            string fromName = br.ReadString();
            string toName = br.ReadString();
            bool fromLocked = br.ReadBoolean();
            bool toLocked = br.ReadBoolean();

            string fromCoordinateSystemJSON = br.ReadString();
            // The type check runs on the raw JSON before deserialization, so types are screened
            // before any object is built.
            if (!HasOnlyModelTypes(fromCoordinateSystemJSON))
            {
                br.Close();
                return false;
            }
            CoordinateSystem fromCoordinateSystem = JsonConvert.DeserializeObject<CoordinateSystem>(fromCoordinateSystemJSON, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto });
            var fromChecksum = br.ReadString();

            // Check checksum of the from coordinate system
            if (fromChecksum != ConvertFromManaged.CalculateChecksum(fromCoordinateSystem))
            {
                br.Close();
                return false;
            }


            string toCoordinateSystemJSON = br.ReadString();
            if (!HasOnlyModelTypes(toCoordinateSystemJSON))
            {
                br.Close();
                return false;
            }
            CoordinateSystem toCoordinateSystem = JsonConvert.DeserializeObject<CoordinateSystem>(toCoordinateSystemJSON, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.Auto });
            var toChecksum = br.ReadString();

            // Check checksum of the to coordinate system
            if (toChecksum != ConvertFromManaged.CalculateChecksum(toCoordinateSystem))
            {
                br.Close();
                return false;
            }

            // The two counts size the arrays that ReadInputCoordinates fills record by record.
            int numberOfFromCoords = br.ReadInt32();
            int numberOfToCoords = br.ReadInt32();
            InputCoordinate[] fromCoords = new InputCoordinate[numberOfFromCoords];
            InputCoordinate[] toCoords = new InputCoordinate[numberOfToCoords];

            bool idMatching = br.ReadBoolean();
            bool indexMatching = br.ReadBoolean();
            
            EstimateParameters.EstimationType estimationType = (EstimateParameters.EstimationType)Enum.Parse(typeof(EstimateParameters.EstimationType), br.ReadString());
            
            // Files older than format 2.0 have no container names, and the names in the match view
            // are left unchanged.
            if(version >= 2.0)
            {
                string fromContainerName = br.ReadString();
                matchCoordinates.FromContainerName = fromContainerName;
            }
            ReadInputCoordinates(serviceProvider, fromCoordinateSystem, br, fromCoords);

            if(version >= 2.0)
            {
                string toContainerName = br.ReadString();
                matchCoordinates.ToContainerName = toContainerName;
            }
            ReadInputCoordinates(serviceProvider, toCoordinateSystem, br, toCoords);

            // Five column flags, in the order they were saved.
            resultControl.ShowNameColumn = br.ReadBoolean();
            resultControl.ShowVxColumn = br.ReadBoolean();
            resultControl.ShowVyColumn = br.ReadBoolean();
            resultControl.ShowResidualColumn = br.ReadBoolean();
            resultControl.ShowStdUncertaintyColumn = br.ReadBoolean();

            int numberOfResultCoordinates = br.ReadInt32();
            ResultCoordinate[] resultCoordinates = new ResultCoordinate[numberOfResultCoordinates];

            // Must follow both input lists, since pairs resolve their endpoints by index into
            // them.
            ReadResultCoordinates(br, resultCoordinates, fromCoords, toCoords);

            matchCoordinates.FromCoordinateSystem = fromCoordinateSystem;
            matchCoordinates.ToCoordinateSystem = toCoordinateSystem;
            br.Close();

            // Wrapping the loaded systems in view models lets the saved lock flags be applied
            // through PropagateStatus.
            GTransViewModelService gTransViewModel = new GTransViewModelService();

            CoordinateSystemViewModel fromCoordinateSystemViewModel = new CoordinateSystemViewModel(gTransViewModel, matchCoordinates.FromCoordinateSystem);
            CoordinateSystemViewModel toCoordinateSystemViewModel = new CoordinateSystemViewModel(gTransViewModel, matchCoordinates.ToCoordinateSystem);
            if (fromLocked)
                fromCoordinateSystemViewModel.PropagateStatus(GTransObjectViewModel.ObjectStatus.Locked);
            if (toLocked)
                toCoordinateSystemViewModel.PropagateStatus(GTransObjectViewModel.ObjectStatus.Locked);

            // Load coordinates into matchCoordinates view
            matchCoordinates.LoadCoordinates(indexMatching, idMatching, fromCoords, toCoords, fromCoordinateSystem, toCoordinateSystem);

            // Load coordinates into EstimateResultControl view
            resultControl.LoadResults(resultCoordinates, fromCoordinateSystem, estimationType);

            return true;
        }
    }
}
