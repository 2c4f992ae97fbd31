/*
 * Keeps an XML manifest of digests (name, length, UTC write time, hash) for the data files in one
 * folder, and keeps that list in step with what is on disk. Instances come from the factory
 * methods, or from Load, which reads an existing file, checks its signature and deserializes it
 * through one shared, lazily built XmlSerializer. VerifyAndFix compares the list with the folder
 * listing in stages, from exact name-date-length matches down to name-only matches, and can repair
 * entries in place. Save then serializes the list, optionally signs it and writes it to FilePath.
 * FilePath must be set before FolderName, VerifyAndFix or the single-file methods are used,
 * because each of them derives the folder from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using GalvoMex;

namespace VelviTro.UserSettings.Sync
{
    [XmlRoot("manifest", Namespace = "", IsNullable = false)]
    [Serializable]
    public partial class Manifest
    {
        public const string FILE_EXTENSION = ".upm";
        /// <summary>
        /// Tracking manifests also match FilePattern, so VerifyAndFix drops names ending in this
        /// extension from its folder listing.
        /// </summary>
        public const string FILE_EXTENSION_FOR_TRACKING = ".upm2";

        #region Schema-based attributes and elements
        //Any change here requires update of the schema WMSyncManifest.xsd

        [XmlElement("info")]
        public string Info { get; set; }

        /// <summary>
        /// The tracked digests. VerifyAndFix and the single-file methods edit these entries in
        /// place, so this list is exactly what Save writes.
        /// </summary>
        [XmlArray("files")]
        [XmlArrayItem("file")]
        public List<FileDigest> Files { get; set; }

        #endregion

        /// <summary>
        /// Not stored in the XML; set by the constructors or by Load. Local means the data files
        /// can be read and hashed here; any other location only invalidates hashes.
        /// </summary>
        [XmlIgnore]
        public SyncLocation Location { get; set; }

        /// <summary>
        /// Full path of the manifest file itself. VerifyAndFix removes it from the folder listing
        /// so the manifest is not treated as a data file.
        /// </summary>
        [XmlIgnore]
        public string FilePath { get; set; }

        [XmlIgnore]
        public string FolderName
        {
            get {
                 // Path.GetDirectoryName returns null for a null FilePath, and Directory.GetFiles
                 // and Path.Combine reject that value.
                 return Path.GetDirectoryName(FilePath);
            }
        }

        /// <summary>
        /// Used with Directory.GetFiles in the manifest's folder. For example, a container pattern
        /// "abc" gives "*abc*.upm*", which also lists the history files ("x.upm_lastsync2").
        /// </summary>
        public virtual string FilePattern => string.Format("*{0}*{1}*", Container.FilePattern, FILE_EXTENSION);

        /// <summary>
        /// Load fills this from the signature check, and Save fills it after a write.
        /// </summary>
        [XmlIgnore]
        public bool SignatureValid { get; private set; }

        /// <summary>
        /// Name of the embedded resource in the executing assembly. If no resource has this name,
        /// readers are built without a schema.
        /// </summary>
        private const string XSD = @"WMSyncManifest.xsd";
        /// <summary>
        /// Built once by the XmlSerializer property and shared by every instance and thread.
        /// </summary>
        private static XmlSerializer _XmlSerializer;
        /// <summary>
        /// Gives instances built through the parameterless constructor a container until a factory
        /// sets the real one.
        /// </summary>
        private SettingContainer _container = new SettingContainer(Guid.Empty);

        /// <summary>
        /// Guards the double-checked creation of _XmlSerializer.
        /// </summary>
        private static object _LockMe = new object();
        public SettingContainer Container
        {
            get { return _container; }
            set { _container = value; }
        }

        #region Public api

        protected Manifest()
        {
            // Starts with an empty list so AddFile and VerifyAndFix work on a new instance without
            // a null check.
            Files = new List<FileDigest>();
        }

        protected Manifest(SyncLocation location, string filePath, SettingContainer settingContainer)
            : this()
        {
            // The chained parameterless constructor has already created the empty Files list.
            Container = settingContainer;
            Location = location;
            FilePath = filePath;
        }

        public static Manifest CreateForPhysicalLocation(SyncLocation location, string filePath, SettingContainer settingContainer)
        {
            // Uses filePath exactly as given; Create builds the path from the container instead.
            return new Manifest(location, filePath, settingContainer);
        }

        public static Manifest Create(SyncLocation location, string folder, SettingContainer settingContainer, bool forTracking)
        {
            // ConstructFileFullName takes the folder and the container's naming and turns them
            // into the full manifest path.
            string filePath = ConstructFileFullName(folder, settingContainer, forTracking);
            return new Manifest(location, filePath, settingContainer);
        }

        public static string ConstructFileFullName(string folder, SettingContainer settingContainer, bool forTracking)
        {
            string filename = string.Empty;
            // Per-device containers put ClientName first. For example, ClientName "PC1" and
            // SettingString "abc" give "PC1abc.upm", or "PC1abc.upm2" when forTracking is set. A
            // shared container gives "abc.upm".
            if (settingContainer.IsPerDevice)
                filename = string.Format("{0}{1}{2}", settingContainer.ClientName, settingContainer.SettingString, forTracking ? FILE_EXTENSION_FOR_TRACKING : FILE_EXTENSION);
            else
                filename = string.Format("{0}{1}", settingContainer.SettingString, forTracking ? FILE_EXTENSION_FOR_TRACKING : FILE_EXTENSION);

            return Path.Combine(folder, filename);
        }

        public bool Verify()
        {
            // Runs with fixProblems false: hash recomputation, invalidation, removals and
            // additions are skipped and only traced.
            return VerifyAndFix(false);
        }

        public bool VerifyAndFix(Manifest counterpart = null)
        {
            // Runs with fixProblems true, so the Files entries are repaired in place; Save still
            // has to be called to persist them.
            return VerifyAndFix(true, counterpart);
        }

        private bool VerifyAndFix(bool fixProblems, Manifest counterpart = null)
        {
            // Matching runs in four stages, and each stage only sees the digests and disk files
            // that earlier stages left unclaimed. The result reflects the first stage alone, so a
            // manifest that needed any later stage returns false even after it has been fixed.
            ELROVANDiagnostics.TraceInfo("Fix={0} {1} {2}", fixProblems, this.Location, this.FilePath);

            //
            //Get list of all physical files
            //
            List<String> filenames = System.IO.Directory.GetFiles(FolderName, FilePattern).ToList();
            // The manifest's own file matches FilePattern, so it is taken out of the listing here.
            filenames.Remove(FilePath);
            // Lock files and tracking manifests in the same folder are excluded by extension,
            // ignoring case.
            filenames.RemoveAll(f => f.EndsWith(Manifest.FILE_EXTENSION_FOR_TRACKING, StringComparison.CurrentCultureIgnoreCase)
                || f.EndsWith(Locker.LOCKFILE_EXTENSION, StringComparison.CurrentCultureIgnoreCase));
            // This list shrinks as each stage claims files. Whatever is left at the end is
            // untracked.
            List<FileInfo> physicalFileInfos = filenames.Select(pf => new FileInfo(pf)).ToList();

            List<FileDigest> processedFiles = new List<FileDigest>();
            // Working copy of Files. It holds the same FileDigest objects, so edits made through
            // it change Files, while removing entries from it does not.
            List<FileDigest> mDF = new List<FileDigest>();
            mDF.AddRange(Files.Select(f => f));

            //
            //Files matching by filename, date and length (fast verification)
            //
            var matchingFiles = mDF.SelectMany(f => physicalFileInfos, (f, pf) => new { f, pf }).Where(a => a.pf.Name.Equals(a.f.Filename, StringComparison.InvariantCultureIgnoreCase)
                && a.pf.LastWriteTimeUtc.Equals(a.f.FileDateTimeUtc) && a.pf.Length == a.f.Length)
                .Select(a => new { PhysicalFile = a.pf, FileDigest = a.f }).ToList();
            // Entries that match the disk exactly but carry an invalid hash. They count against
            // allGood even when the hash is recomputed.
            var invalidHashFiles = matchingFiles.Where(m => m.FileDigest.HashIsValid == false).ToList();
            invalidHashFiles.ForEach(m =>
            {
                if (!fixProblems)
                    return;

                // Only Local can read the data to rehash it; any other location just traces the
                // entry.
                if (this.Location == SyncLocation.Local)
                {
                    ELROVANDiagnostics.TraceDebug("Recalculating hash of {0} for location {1}, data file {2}", m.FileDigest, this.Location, this.FilePath);
                    m.FileDigest.Hash = Utils.ComputeHash(m.PhysicalFile.FullName);
                }
                else
                    ELROVANDiagnostics.TraceDebug("File with invalid hash {0} for location {1}, data file {2}", m.FileDigest, this.Location, this.FilePath);
            });
            processedFiles.AddRange(matchingFiles.Select(m => m.FileDigest));
            matchingFiles.ForEach(m => physicalFileInfos.Remove(m.PhysicalFile));
            // Drops the claimed digests from the working copy so later stages cannot match them
            // again.
            mDF.RemoveAll(processedFiles.Contains);

            // Example: Files holds a.dat and b.dat, and the disk holds an unchanged a.dat plus
            // c.dat. b.dat stays in mDF and c.dat stays in physicalFileInfos, so the result is
            // false.
            bool allGood = mDF.Count == 0 && physicalFileInfos.Count == 0 && invalidHashFiles.Count == 0;

            if (!allGood)
            {
                //
                //Files matching by date and length only (renamed files)
                //
                var renamedFiles = mDF.SelectMany(f => physicalFileInfos, (f, pf) => new { f, pf }).Where(a =>
                    a.pf.LastWriteTimeUtc.Equals(a.f.FileDateTimeUtc) && a.pf.Length == a.f.Length)
                    .Select(a => new { PhysicalFile = a.pf, FileDigest = a.f }).ToList();
                // A leftover digest whose length and write time equal a disk file's is taken as
                // renamed and given the disk name. Continuing the example, b.dat becomes c.dat if
                // their sizes and times agree.
                renamedFiles.ForEach(m =>
                {
                    ELROVANDiagnostics.TraceInfo("Corrected filename of {0} to {1} for location {2}, manifest {3}{4}", m.FileDigest, m.PhysicalFile.Name, this.Location, this.FilePath, fixProblems ? " (fixed)" : string.Empty);
                    m.FileDigest.Filename = m.PhysicalFile.Name;
                });
                processedFiles.AddRange(renamedFiles.Select(m => m.FileDigest));
                renamedFiles.ForEach(m => physicalFileInfos.Remove(m.PhysicalFile));
                mDF.RemoveAll(processedFiles.Contains);

                //
                //Files matching by filename only, content has changed (slow verification)
                //
                var changedItems = mDF.SelectMany(f => physicalFileInfos, (f, pf) => new { f, pf }).Where(a => a.pf.Name.Equals(a.f.Filename, StringComparison.InvariantCultureIgnoreCase))
                    .Select(a => new { PhysicalFile = a.pf, FileDigest = a.f }).ToList();
                // Same name but different size or time means the content changed. The hash is
                // recomputed on Local and invalidated elsewhere.
                changedItems.ForEach(m =>
                {
                    ELROVANDiagnostics.TraceInfo("Changed item {0} for location {1}, manifest {2}{3}", m.FileDigest, this.Location, this.FilePath, fixProblems ? " (fixed)" : string.Empty);
                    if (!fixProblems)
                        return;

                    if (this.Location == SyncLocation.Local)
                    {
                        ELROVANDiagnostics.TraceDebug("Recalculating hash of {0} for location {1}, data file {2}", m.FileDigest, this.Location, this.FilePath);
                        m.FileDigest.Hash = Utils.ComputeHash(m.PhysicalFile.FullName);
                    }
                    else
                    {
                        ELROVANDiagnostics.TraceDebug("> Invalidated {0} for location {1} field manifest {2}", m.FileDigest, this.Location, this.FilePath);
                        m.FileDigest.InvalidateHash();
                    }
                    // Length and time are taken from disk, so the next verification can match this
                    // entry in the fast stage.
                    m.FileDigest.Length = m.PhysicalFile.Length;
                    m.FileDigest.FileDateTimeUtc = m.PhysicalFile.LastWriteTimeUtc;
                });
                processedFiles.AddRange(changedItems.Select(m => m.FileDigest));
                changedItems.ForEach(m => physicalFileInfos.Remove(m.PhysicalFile));
                // Digests still in the working copy after this point have no file on disk.
                mDF.RemoveAll(processedFiles.Contains);

                //
                //Remove from the manifest those files that don't physically exist
                //
                mDF.ForEach(m =>
                {
                    // Removal goes through Files, because mDF is only a copy of the list.
                    ELROVANDiagnostics.TraceInfo("removing {0} for location {1}, manifest {2}{3}", m, this.Location, this.FilePath, fixProblems ? " (removed)" : string.Empty);
                    if (fixProblems)
                        Files.Remove(m);
                });

                // Disk files that no stage claimed are handed to TraceUntrackedFile.
                physicalFileInfos.ForEach(pf => TraceUntrackedFile(pf, fixProblems));
            }

            ELROVANDiagnostics.TraceInfo(@"Location {0} field manifest {1}: {2}", this.Location, this.FilePath, allGood ? "all good" : fixProblems ? "fixed" : "not fixed");

            // This is true only when the fast stage matched everything with valid hashes.
            return allGood;
        }

        /// <summary>
        /// Traces a file on disk that the manifest does not know; when fixing, adds it, with its hash where
        /// the data can be read (Local) and an invalidated hash elsewhere.
        /// </summary>
        private void TraceUntrackedFile(FileInfo file, bool fix)
        {
            ELROVANDiagnostics.TraceInfo("Untracked file {0} for location {1}, manifest {2}{3}", file.Name, this.Location, this.FilePath, fix ? " (added)" : string.Empty);
            if (!fix)
                return;

            // The new entry takes the disk name, size and UTC write time, so a later VerifyAndFix
            // matches it in the fast stage.
            FileDigest fd = new FileDigest(file.Name, file.Length, file.LastWriteTimeUtc);
            if (this.Location == SyncLocation.Local)
                fd.Hash = Utils.ComputeHash(file.FullName);
            else
                fd.InvalidateHash();
            // AddFile skips the entry if Files already contains an equal FileDigest.
            AddFile(fd);
        }

        public Manifest CreateShallowClone()
        {
            // The clone shares Location, FilePath and the same Container object, but it starts
            // with an empty Files list.
            return Manifest.CreateForPhysicalLocation(Location, FilePath, this.Container);
        }

        public bool Save(bool sign = true, bool saveIfEmpty = true)
        {
            // An empty manifest with saveIfEmpty false is not written and returns false.
            if (this.Files.Count == 0 && !saveIfEmpty)
                return false;

            bool saved = false;

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                using (MemoryStream ms = new MemoryStream())
                {
                    // Serializes to memory and reloads the result as an XmlDocument, so that Sign
                    // can work on the DOM before anything is written.
                    Manifest.Serialize(this, ms);
                    ms.Position = 0;
                    xmlDoc.Load(ms);
                }

                //Sign the document
                bool signatureOK = false;
                if (sign)
                {
                    // When signing fails, the failure is traced and the unsigned document is still
                    // written below, leaving SignatureValid false.
                    signatureOK = xmlDoc.Sign();
                    if (!signatureOK)
                    {
                        ELROVANDiagnostics.TraceCritical("Signature of the manifest failed {0} for location {1}", FilePath, this.Location);
                    }
                }

                //Save it
                using (FileStream fs = File.Create(FilePath, 10240, FileOptions.WriteThrough))
                {
                    // File.Create replaces any existing manifest, and WriteThrough asks the OS to
                    // write straight through its cache. The writer uses the same UTF-16 settings
                    // as Serialize.
                    XmlWriter xwr = CreateWriter(fs);
                    xmlDoc.Save(xwr);
                    fs.Flush();
                    fs.Close();
                }

                // Set after a successful write: valid only when the document was signed.
                SignatureValid = signatureOK;

                saved = true;
            }
            catch (Exception ex)
            {
                // Any failure while serializing, signing or writing ends here. SignatureValid
                // keeps its previous value and the method returns false.
                ExceptionHandler.HandleException(ex);
                ELROVANDiagnostics.TraceCritical("Failed to save {0} for location {1}", FilePath, this.Location);
            }

            return saved;
        }

        public static Manifest LoadOrCreate(string filename, SyncLocation location, SettingContainer settingContainer, out bool signatureOk)
        {
            // Load returns null when the file is missing or cannot be read. A new in-memory
            // manifest is made only if a container was supplied, and it is not saved here.
            Manifest manifest = Load(filename, location, out signatureOk);
            if (manifest == null && settingContainer != null)
            {
                ELROVANDiagnostics.TraceInfo(@"Manifest for location {0}, filename {1} is null, creating a new one with container = {2}", location, filename, settingContainer);
                manifest = CreateForPhysicalLocation(location, filename, settingContainer);
            }
            return manifest;
        }

        public static Manifest Load(string filename, SyncLocation location, out bool signatureOK)
        {
            Manifest manifest = null;
            // Stays false for a missing file, for a failed load and for the create path of
            // LoadOrCreate.
            signatureOK = false;
            try
            {
                if (GalvoMex.FileOperations.FileExists(filename))
                {
                    XmlDocument xdoc = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched while loading.
                    xdoc.XmlResolver = null;
                    xdoc.Load(filename);
                    // A failed check only logs a warning. The manifest is still returned, with
                    // SignatureValid false.
                    signatureOK = xdoc.VerifySignature();
                    if (!signatureOK)
                        ELROVANDiagnostics.TraceWarning("Signature check failed for {0}", filename);

                    // The XmlDocument overload defaults to no schema validation.
                    manifest = Manifest.Deserialize(xdoc);
                    // These properties are not stored in the XML, so they are set from the call
                    // arguments.
                    manifest.FilePath = filename;
                    manifest.SignatureValid = signatureOK;
                    manifest.Location = location;
                }
                else
                    ELROVANDiagnostics.TraceWarning("File does not exist {0}", filename);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                ELROVANDiagnostics.TraceCritical("Failed to load from file {0}", filename);
            }

            return manifest;
        }

        public void AddFile(FileDigest file)
        {
            // Contains relies on FileDigest equality, so a digest already present is not added
            // twice.
            if (!Files.Contains(file))
                Files.Add(file);
        }

        private FileDigest FindFileByName(string fileName)
        {
            // Returns the first entry whose name matches, ignoring case.
            return Files.FirstOrDefault(fd => fd.Filename.Equals(fileName, StringComparison.CurrentCultureIgnoreCase));
        }

        public bool AddFile(string fileName)
        {
            bool success = false;
            try
            {
                if (FindFileByName(fileName) == null)
                {
                    // fileName is relative to the manifest's folder. FileInfo.Length throws for a
                    // missing file, and that exception is caught below, so the method returns
                    // false.
                    string path = Path.Combine(FolderName, fileName);
                    FileInfo fi = new FileInfo(path);
                    // The hash is not computed here; UpdateFile with calcHash or VerifyAndFix on
                    // Local fills it later.
                    FileDigest fd = new FileDigest(fileName, fi.Length, fi.LastWriteTimeUtc);

                    AddFile(fd);
                }
                else
                {
                    //The file is already there

                    ELROVANDiagnostics.TraceWarning("Adding file which already exists in the manifest {0}", fileName);
                }
                // Also true when the name was already listed; that case only logs a warning.
                success = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return success;
        }

        public bool RenameFile(string originalFileName, string newFileName)
        {
            bool success = false;
            try
            {
                FileDigest fd = FindFileByName(originalFileName);
                if (fd == null)
                {
                    ELROVANDiagnostics.TraceWarning("Could not rename '{0}' to '{1}' because '{0}' is not in the manifest", originalFileName, newFileName);
                    // An unknown original name is treated as a new file and read from disk under
                    // the new name.
                    AddFile(newFileName);
                }
                else
                    fd.Filename = newFileName;

                success = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return success;
        }

        public bool UpdateFile(string fileName, bool calcHash = false)
        {
            bool success = false;
            try
            {
                FileDigest fd = FindFileByName(fileName);
                if (fd == null)
                {
                    ELROVANDiagnostics.TraceWarning("File not known in manifest {0}, adding.", fileName);
                    // An unknown file is added without a hash, even when calcHash is true.
                    AddFile(fileName);
                }
                else
                {
                    string path = Path.Combine(FolderName, fileName);
                    FileInfo fi = new FileInfo(path);
                    // Refreshes size and time from disk; the stored hash changes only when
                    // calcHash is set.
                    fd.Length = fi.Length;
                    fd.FileDateTimeUtc = fi.LastWriteTimeUtc;
                    if (calcHash)
                        fd.Hash = Utils.ComputeHash(path);
                }

                success = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return success;

        }

        public bool RemoveFile(string fileName)
        {
            bool success = false;
            try
            {
                FileDigest fd = FindFileByName(fileName);
                if (fd == null)
                {
                    ELROVANDiagnostics.TraceWarning("Could not remove file because it is not in the manifest {0}", fileName);
                }
                else
                    this.Files.Remove(fd);

                // Returns true even when the name was not in the manifest.
                success = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return success;
        }

        #endregion Public api

        #region Serialization/deserialzation

        private static XmlSerializer XmlSerializer
        {
            get
            {
                if (_XmlSerializer == null)
                {
                    lock (_LockMe)
                    {
                        if (_XmlSerializer == null)
                        {
                            // ManifestOtherFiles is passed as an extra type, so the serializer can
                            // also handle that type in place of Manifest.
                            _XmlSerializer = new XmlSerializer(typeof(Manifest), new Type[] { typeof(ManifestOtherFiles) });
                        }
                    }
                }
                return _XmlSerializer;
            }
        }

        #region static

        public static Manifest Deserialize(byte[] xml, bool checkSchema = true)
        {
            // Raw bytes are validated against the schema by default, unlike the XmlDocument
            // overload below.
            using (XmlReader xreader = CreateReader(xml, checkSchema))
            {
                return XmlSerializer.Deserialize(xreader) as Manifest;
            }
        }

        public static Manifest Deserialize(XmlDocument xdoc, bool checkSchema = false)
        {
            using (XmlReader xreader = CreateReader(xdoc, checkSchema))
            {
                return XmlSerializer.Deserialize(xreader) as Manifest;
            }
        }

        public static XmlWriter Serialize(Manifest manifest, Stream stream)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // An empty prefix mapped to an empty namespace stops the serializer from adding its
            // default xmlns:xsi and xmlns:xsd declarations.
            ns.Add("", "");
            XmlWriter xw = CreateWriter(stream);
            XmlSerializer.Serialize(xw, manifest, ns);
            // The writer is returned without being disposed, and CloseOutput false keeps the
            // stream open for the caller, as Save needs when it rewinds and reads it.
            return xw;
        }

        private static XmlWriter CreateWriter(Stream stream)
        {
            // Encoding.Unicode writes UTF-16 with an XML declaration, for both Serialize and Save.
            return XmlWriter.Create(stream, new XmlWriterSettings()
            {
                OmitXmlDeclaration = false,
                CloseOutput = false,
                ConformanceLevel = ConformanceLevel.Document,
                Encoding = Encoding.Unicode,

            });
        }

        private static XmlReader CreateReader(byte[] xml, bool checkSchema)
        {
            MemoryStream ms = new MemoryStream(xml);
            return CreateReader(ms, checkSchema);
        }

        private static XmlReader CreateReader(XmlDocument xml, bool checkSchema)
        {
            // Reading starts at the root element of the loaded document.
            XmlNodeReader base_reader = new XmlNodeReader(xml.DocumentElement);
            return CreateReader(base_reader, checkSchema);
        }

        private static XmlReader CreateReader(XmlNodeReader baseReader, bool checkSchema)
        {
            return XmlReader.Create(baseReader, ConstructXmlReaderSettings(checkSchema));
        }

        private static XmlReader CreateReader(Stream stream, bool checkSchema)
        {
            return XmlReader.Create(stream, ConstructXmlReaderSettings(checkSchema));
        }

        private static XmlReaderSettings ConstructXmlReaderSettings(bool checkSchema)
        {
            XmlReaderSettings xr = new XmlReaderSettings();
            // Character checking is turned off, so characters outside the XML range do not stop
            // reading.
            xr.CheckCharacters = false;
            xr.CloseInput = false;
            xr.ConformanceLevel = ConformanceLevel.Document;

            // Without this setting the schema added below is compiled but not applied to the
            // input.
            if (checkSchema)
                xr.ValidationType = ValidationType.Schema;


            Assembly a = Assembly.GetExecutingAssembly();
            // A null stream means the resource is absent, and the settings are returned without a
            // schema.
            Stream schemaStream = a.GetManifestResourceStream(XSD);
            try
            {
                if (schemaStream != null)
                {
                    XmlSchema xsd = System.Xml.Schema.XmlSchema.Read(schemaStream, delegate (object sender, ValidationEventArgs ea)
                    {
                        // Any error in reading the schema is thrown as an XmlSchemaException
                        // instead of being ignored.
                        throw new XmlSchemaException("XML content failes schema validation", ea.Exception);
                    });

                    xr.Schemas.Add(xsd);

                    xr.Schemas.Compile();

                }
            }
            finally
            {
                // The schema is compiled before this point, so the resource stream can be disposed
                // here.
                if (schemaStream != null)
                    schemaStream.Dispose();
            }

            return xr;
        }


        #endregion static

        #endregion Serialization/deserialzation
    }
}
