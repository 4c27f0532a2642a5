using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using MetadataExtractor.Formats.Xmp;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using SharpCompress.Readers;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Classification;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Models.Requests;
using static ObleVex.Core.Languages.Language;

namespace ObleVex.Core.Services
{
    /// <summary>
    /// Fills FileMetadata from the file system, then runs exactly one extractor chosen by the
    /// classified group. Extractor failures become metadata entries or log lines. Only cancellation
    /// escapes.
    /// </summary>
    public class MetadataService : IMetadataService
    {
        private readonly string _logContext;
        public MetadataService() { _logContext = GetType().Name; }

        // ----------------------------------------------------------------------
        // 1. ANALISI FILE (Entry Point)
        // ----------------------------------------------------------------------
        public async Task<FileMetadata> AnalyzeFileAsync(string filePath, CancellationToken ct = default)
        {
            const string methodName = nameof(AnalyzeFileAsync);
            Tracer.Log(LogLevel.Debug, LogCategory.Service, _logContext, $"{methodName} START - {Path.GetFileName(filePath)}");

            // FileInfo.Length throws for a missing file. That and early cancellation are not
            // caught here.
            ct.ThrowIfCancellationRequested();
            var fileInfo = new FileInfo(filePath);
            // Extension is stored lowercase without the dot, while Classify gets the dotted form.
            // For "Photo.JPG" that is "jpg" versus ".jpg".
            var result = new FileMetadata
            {
                FileName = fileInfo.Name,
                Extension = Path.GetExtension(filePath).ToLower().TrimStart('.'),
                LocalPath = filePath,
                SizeBytes = fileInfo.Length,
                CreationDate = fileInfo.CreationTime,
                LastModified = fileInfo.LastWriteTime,
                Group = FileTypeClassifier.Classify(Path.GetExtension(filePath).ToLower())
            };

            // If ct is already cancelled when Task.Run is scheduled, awaiting it throws
            // OperationCanceledException.
            await Task.Run(() =>
            {
                // Cancellation seen here returns normally, so the caller gets the basic file
                // fields without extended metadata.
                if (ct.IsCancellationRequested) return;
                // Groups without a case here are returned with only the file-system fields.
                switch (result.Group)
                {
                    case FileTypeGroup.Image:
                        ExtractImageMetadata(filePath, result, ct);
                        break;
                    case FileTypeGroup.Multimedia:
                        ExtractMultimediaMetadata(filePath, result, ct);
                        break;
                    case FileTypeGroup.Document:
                        var ext = Path.GetExtension(filePath).ToLower();
                        // Plain-text extensions get line and encoding stats. Every other document
                        // extension goes to the PDF/Office path.
                        if (ext == ".txt" || ext == ".csv" || ext == ".log")
                        {
                            ExtractTextMetadata(filePath, result, ct);
                        }
                        else
                        {
                            ExtractDocumentMetadata(filePath, result, ct);
                        }
                        break;
                    case FileTypeGroup.Others:
                        ExtractOthersMetadata(filePath, result, ct);
                        break;
                }
            }, ct);
            Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, $"{methodName} END");
            return result;
        }


        // ----------------------------------------------------------------------
        // 2. IMMAGINI (Aggiunto GPS e C2PA/XMP specifici)
        // ----------------------------------------------------------------------
        private void ExtractImageMetadata(string filePath, FileMetadata result, CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                // ReadMetadata throws on unreadable or unsupported images. That lands in the catch
                // below as an ExtractionError entry.
                var directories = ImageMetadataReader.ReadMetadata(filePath);

                // 1. Dump Generico con Sanificazione (Copre EXIF, IPTC, ecc.)
                foreach (var directory in directories)
                {
                    ct.ThrowIfCancellationRequested();
                    foreach (var tag in directory.Tags)
                    {
                        // Only spaces are stripped. Directory "Exif IFD0" with tag "Date/Time"
                        // gives the key "ExifIFD0_Date/Time".
                        string key = $"{directory.Name.Replace(" ", "")}_{tag.Name.Replace(" ", "")}";
                        // Duplicate keys keep the first value, because AddSanitizedProperty never
                        // overwrites short values.
                        AddSanitizedProperty(result.ExtendedMetadata, key, tag.Description);
                    }
                }

                // 2. Estrazione Geo-Localizzazione (Specifico per Mappe)
                var gpsDir = directories.OfType<GpsDirectory>().FirstOrDefault();
                if (gpsDir != null)
                {
                    // GpsLatitude e GpsLongitude sono array di 3 Rationals (Gradi, Minuti, Secondi)
                    var lat = gpsDir.GetRationalArray(GpsDirectory.TagLatitude);
                    var latRef = gpsDir.GetString(GpsDirectory.TagLatitudeRef);

                    var lon = gpsDir.GetRationalArray(GpsDirectory.TagLongitude);
                    var lonRef = gpsDir.GetString(GpsDirectory.TagLongitudeRef);

                    // All four GPS tags must be present with at least three components each, or no
                    // coordinates are written.
                    if (lat != null && latRef != null && lon != null && lonRef != null && lat.Length >= 3 && lon.Length >= 3)
                    {
                        // Conversione DMS (Degree-Minute-Second) in Decimale
                        double decLat = lat[0].ToDouble() + lat[1].ToDouble() / 60.0 + lat[2].ToDouble() / 3600.0;
                        double decLon = lon[0].ToDouble() + lon[1].ToDouble() / 60.0 + lon[2].ToDouble() / 3600.0;

                        // The reference letter carries the hemisphere. S and W make the value
                        // negative, in any letter case.
                        if (latRef.Equals("S", System.StringComparison.OrdinalIgnoreCase)) decLat = -decLat;
                        if (lonRef.Equals("W", System.StringComparison.OrdinalIgnoreCase)) decLon = -decLon;

                        // Salviamo coordinate gia' calcolate per comodita' UI
                        result.ExtendedMetadata["Calculated_Latitude"] = decLat;
                        result.ExtendedMetadata["Calculated_Longitude"] = decLon;
                    }
                }

                // 3. Rilevamento C2PA (XMP) per Provenance e AI
                CheckC2PAProvenance(directories, result);
            }
            catch (System.OperationCanceledException) { throw; }
            catch (System.Exception ex)
            {
                // Cancellation is rethrown above, so it never ends up recorded as an
                // ExtractionError.
                Tracer.Log(LogLevel.Error, LogCategory.Service, _logContext, $"ExtractImageMetadata Error: {ex.Message}");
                result.ExtendedMetadata["ExtractionError"] = ex.Message;
            }
        }


        // ----------------------------------------------------------------------
        // 3. MULTIMEDIA (Aggiunto Tecnico Video e Fallback)
        // ----------------------------------------------------------------------
        private void ExtractMultimediaMetadata(string filePath, FileMetadata result, CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                // TagLib.File.Create throws for unsupported containers. The using block releases
                // the file handle either way.
                using (TagLib.File file = TagLib.File.Create(filePath))
                {
                    ct.ThrowIfCancellationRequested();
                    // 1. Estrazione Specifica Tecnica (Bitrate, Codec, Risoluzione Video)
                    // TagLib ne sa molto di più per i container video (MP4, MKV, MOV) rispetto a MetadataExtractor
                    var props = file.Properties;
                    if (props != null)
                    {
                        // Duration is stored as a TimeSpan object, AudioBitrate in kbps and
                        // SampleRate in Hz.
                        result.ExtendedMetadata["Duration"] = props.Duration; // TimeSpan
                        result.ExtendedMetadata["AudioBitrate"] = props.AudioBitrate; // kbps
                        result.ExtendedMetadata["SampleRate"] = props.AudioSampleRate; // Hz

                        // Dati Video
                        if (props.VideoWidth > 0)
                        {
                            // Width and height are recorded only when TagLib reports a video
                            // stream, meaning VideoWidth is above zero.
                            result.ExtendedMetadata["Width"] = props.VideoWidth;
                            result.ExtendedMetadata["Height"] = props.VideoHeight;
                            // "1920x1080 (720p)" - Utile per distinguere 4K da HD
                            if (!string.IsNullOrEmpty(props.Description))
                                result.ExtendedMetadata["TechnicalDescription"] = props.Description;
                        }
                    }
                    ct.ThrowIfCancellationRequested();
                    // 2. Tag Musicali Standard (ID3)
                    var tag = file.Tag;
                    if (tag != null)
                    {
                        if (!string.IsNullOrEmpty(tag.Title)) result.ExtendedMetadata["Title"] = tag.Title;
                        if (!string.IsNullOrEmpty(tag.FirstPerformer)) result.ExtendedMetadata["Artist"] = tag.FirstPerformer;
                        if (!string.IsNullOrEmpty(tag.Album)) result.ExtendedMetadata["Album"] = tag.Album;
                        // Year is unsigned, and 0 means no year tag, so it is skipped.
                        if (tag.Year > 0) result.ExtendedMetadata["Year"] = tag.Year;
                        if (!string.IsNullOrEmpty(tag.FirstGenre)) result.ExtendedMetadata["Genre"] = tag.FirstGenre;
                    }
                }
            }
            catch (System.OperationCanceledException) { throw; }
            catch (System.Exception ex)
            {
                Tracer.Log(LogLevel.Error, LogCategory.Service, _logContext, $"ExtractMultimediaMetadata Error: {ex.Message}");
                result.ExtendedMetadata["ExtractionError"] = $"TagLib error: {ex.Message}";
            }
        }


        // ----------------------------------------------------------------------
        // 4. DOCUMENTI (Aggiunto PDF, Office Metadata)
        // ----------------------------------------------------------------------
        private void ExtractDocumentMetadata(string filePath, FileMetadata result, CancellationToken ct)
        {
            try
            {
                ct.ThrowIfCancellationRequested();
                string ext = Path.GetExtension(filePath).ToLower();
                // 1. Gestione PDF (Nativa con PDFSharp)
                if (ext == ".pdf")
                {
                    // Apertura in modalità Import, sufficiente per leggere i metadati
                    using (PdfDocument document = PdfReader.Open(filePath, PdfDocumentOpenMode.Import))
                    {
                        // Import mode is enough to read Info and page count. Version is held times
                        // ten, so 17 is written below as "1.7".
                        ct.ThrowIfCancellationRequested();
                        // A. Info Standard del Documento
                        var info = document.Info;
                        if (!string.IsNullOrEmpty(info.Title)) result.ExtendedMetadata["Title"] = info.Title;
                        if (!string.IsNullOrEmpty(info.Author)) result.ExtendedMetadata["Author"] = info.Author;
                        if (!string.IsNullOrEmpty(info.Subject)) result.ExtendedMetadata["Subject"] = info.Subject;
                        if (!string.IsNullOrEmpty(info.Keywords)) result.ExtendedMetadata["Keywords"] = info.Keywords;

                        // A default CreationDate means the PDF carries none, so no key is written.
                        if (info.CreationDate != default) result.ExtendedMetadata["DocCreationDate"] = info.CreationDate;
                        if (!string.IsNullOrEmpty(info.Producer)) result.ExtendedMetadata["Producer"] = info.Producer;
                        if (!string.IsNullOrEmpty(info.Creator)) result.ExtendedMetadata["CreatorApp"] = info.Creator;

                        // B. Dati Tecnici PDF
                        result.ExtendedMetadata["PdfVersion"] = (document.Version / 10.0).ToString("0.0");
                        result.ExtendedMetadata["PageCount"] = document.PageCount;
                    }
                    // PDFs return here, so they never reach the Office ZIP path.
                    return; // Fatto per i PDF
                }

                // 2. Gestione Documenti Office (Fallback su ZIP XML)
                // Utile perché MetadataExtractor a volte non espone docProps/core.xml correttamente dagli ZIP wrapper
                if (ext.StartsWith(".doc") || ext.StartsWith(".xls") || ext.StartsWith(".ppt"))
                {
                    // The prefix test also matches legacy binary .doc/.xls/.ppt. Those are not ZIP
                    // files, OpenRead throws, and the silent catch leaves no Office keys.
                    ExtractOfficeMetadata(filePath, result, ct);
                }
            }
            catch (System.OperationCanceledException) { throw; }
            catch (System.Exception ex) when (ex.Message.Contains("password", System.StringComparison.OrdinalIgnoreCase))
            {
                // Documento protetto da password: PdfReader lancia solitamente InvalidOperationException
                // con messaggio localizzato/tradotto (es. "Documento protetto da password.") quando si
                // tenta di aprire un PDF cifrato senza fornire la password. Mostriamo un messaggio
                // informativo dedicato invece dell'errore tecnico grezzo.
                Tracer.Log(LogLevel.Information, LogCategory.Service, _logContext, $"ExtractDocumentMetadata: PDF protetto da password, metadati non leggibili.");
                // The branch is chosen by the exception's message text. A message without
                // "password" falls through to the generic document error.
                result.ExtendedMetadata["ExtractionError"] = UI_MetadataPdfPasswordProtectedText;
            }
            catch (System.Exception ex)
            {
                Tracer.Log(LogLevel.Error, LogCategory.Service, _logContext, $"ExtractDocumentMetadata Error: {ex.Message}");
                result.ExtendedMetadata["ExtractionError"] = $"Document error: {ex.Message}";
            }
        }

        // Helper per documenti Open XML (docx, xlsx, pptx)
        private void ExtractOfficeMetadata(string filePath, FileMetadata result, CancellationToken ct)
        {
            // Any failure other than cancellation is swallowed, because this is only a fallback
            // for extra keys.
            try
            {
                ct.ThrowIfCancellationRequested();
                // OpenRead throws for files that are not ZIP archives.
                using (var archive = ZipFile.OpenRead(filePath))
                {
                    // 1. Estrazione da docProps/core.xml (Document Properties)
                    var coreEntry = archive.GetEntry("docProps/core.xml");
                    if (coreEntry != null)
                    {
                        ct.ThrowIfCancellationRequested();
                        using (var stream = coreEntry.Open())
                        {
                            var doc = System.Xml.Linq.XDocument.Load(stream);
                            // Definizione Namespace standard Dublin Core e OPC
                            System.Xml.Linq.XNamespace dc = "http://purl.org/dc/elements/1.1/";
                            System.Xml.Linq.XNamespace cp = "http://schemas.openxmlformats.org/package/2006/metadata/core-properties";

                            // Lettura con null-propagation (?.)
                            var title = doc.Root?.Element(dc + "title")?.Value;
                            var creator = doc.Root?.Element(dc + "creator")?.Value;
                            var lastModBy = doc.Root?.Element(cp + "lastModifiedBy")?.Value;
                            var revision = doc.Root?.Element(cp + "revision")?.Value;
                            var contentStatus = doc.Root?.Element(cp + "contentStatus")?.Value;

                            if (!string.IsNullOrEmpty(title)) result.ExtendedMetadata["Title"] = title;
                            // Title and Author reuse the PDF key names, so consumers read one key
                            // whatever the document kind.
                            if (!string.IsNullOrEmpty(creator)) result.ExtendedMetadata["Author"] = creator;
                            if (!string.IsNullOrEmpty(lastModBy)) result.ExtendedMetadata["LastAuthor"] = lastModBy;
                            if (!string.IsNullOrEmpty(revision)) result.ExtendedMetadata["Revision"] = revision;
                            if (!string.IsNullOrEmpty(contentStatus)) result.ExtendedMetadata["ContentStatus"] = contentStatus;
                        }
                    }

                    // 2. Estrazione da docProps/app.xml (Extended Properties)
                    var appEntry = archive.GetEntry("docProps/app.xml");
                    if (appEntry != null)
                    {
                        ct.ThrowIfCancellationRequested();
                        using (var stream = appEntry.Open())
                        {
                            var doc = System.Xml.Linq.XDocument.Load(stream);
                            System.Xml.Linq.XNamespace ep = "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties";

                            // Nei file app.xml i tag si chiamano "Application" e "AppVersion"
                            var appName = doc.Root?.Element(ep + "Application")?.Value;
                            var appVer = doc.Root?.Element(ep + "AppVersion")?.Value;

                            if (!string.IsNullOrEmpty(appName)) result.ExtendedMetadata["GeneratorApp"] = appName;
                            if (!string.IsNullOrEmpty(appVer)) result.ExtendedMetadata["AppVersion"] = appVer;
                        }
                    }
                }
            }
            catch (System.OperationCanceledException) { throw; }
            catch { }// Silenzioso, è un fallback
        }

        // ----------------------------------------------------------------------
        // 5. ALTRI FILE (Archivi, Binari, Sigillo Digitale, Sicurezza)
        // ----------------------------------------------------------------------

        // Firme (magic bytes) notissime dei formati archivio trattati da SharpCompress,
        // usate per decidere se un file catalogato come "Altro" merita davvero un tentativo
        // di apertura come archivio. Serve come guardia per non chiamare
        // ReaderFactory.OpenReader su file arbitrari (es. un .exe riconosciuto come Windows
        // Executable) dove reader.Cancel() lanciava un NotSupportedException in fase di
        // Dispose con alcuni lettori di SharpCompress, causando crash non gestito dell'app.
        private static bool LooksLikeArchive(byte[] header)
        {
            // Each length check keeps a short or empty header from indexing out of range. An empty
            // array returns false.
            if (header.Length >= 3 &&
                header[0] == 0x50 && header[1] == 0x4B &&
                (header[2] == 0x03 || header[2] == 0x05 || header[2] == 0x07))
            {
                return true; // ZIP / OpenDocument
            }
            if (header.Length >= 4 &&
                header[0] == 0x52 && header[1] == 0x61 && header[2] == 0x72 && header[3] == 0x21)
            {
                return true; // RAR
            }
            if (header.Length >= 6 &&
                header[0] == 0x37 && header[1] == 0x7A && header[2] == 0xBC &&
                header[3] == 0xAF && header[4] == 0x27 && header[5] == 0x1C)
            {
                return true; // 7-Zip
            }
            if (header.Length >= 2 && header[0] == 0x1F && header[1] == 0x8B)
            {
                return true; // GZip
            }
            return false;
        }

        private void ExtractOthersMetadata(string filePath, FileMetadata result, CancellationToken ct)
        {
            // Leggiamo la firma fuori dal try interno, cosi' da poterla
            // riutilizzare a valle per decidere se il file merita davvero un
            // tentativo di estrazione come archivio (vedi LooksLikeArchive).
            var header = System.Array.Empty<byte>();
            // If reading fails, header stays empty, so the archive step below is skipped.
            try
            {
                ct.ThrowIfCancellationRequested();
                // 1. Firma Digitale / Sicurezza (File Signature)
                // Leggiamo i primi byte per capire cosa è veramente nascosto
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Reads at most 8 bytes. A 3-byte file leaves a 3-element header, and an empty
                    // file leaves an empty one.
                    header = new byte[8];
                    int readBytes = fs.Read(header, 0, (int)System.Math.Min(header.Length, fs.Length));
                    // fs.Read may return fewer bytes than requested, so the array is trimmed to
                    // what was actually read.
                    if (readBytes < header.Length) System.Array.Resize(ref header, readBytes);
                }

                // Convertiamo in Hex
                string hex = System.BitConverter.ToString(header).Replace("-", "");
                // Bytes are joined without dashes, so 0x4D 0x5A becomes "4D5A", matching the
                // prefix tests below.
                result.ExtendedMetadata["FileSignatureHex"] = hex;

                // Identificazione Tecnica di base (Magic Bytes principali)
                if (hex.StartsWith("4D5A")) result.ExtendedMetadata["BinaryType"] = "Windows Executable";
                else if (hex.StartsWith("7F454C46")) result.ExtendedMetadata["BinaryType"] = "Linux Executable";
                // Android APK è un ZIP, verrà gestito dal blocco Archivi sotto
            }
            catch (System.OperationCanceledException) { throw; }
            catch { }

            // 2. Estrazione Archivi (Zip, Rar, 7z, Tar) tramite SharpCompress
            // Lista file interni e metadati di compressione
            // Guardia: procediamo solo se la firma corrisponde davvero a un archivio noto,
            // cosi' evitiamo di invocare ReaderFactory su un eseguibile o altro file binario,
            // caso in cui Cancel() in fase di Dispose lanciava NotSupportedException non gestito.
            if (!LooksLikeArchive(header))
            {
                Tracer.Log(LogLevel.Debug, LogCategory.Service, _logContext, $"ExtractOthersMetadata: nessuna firma di archivio riconosciuta nei primi byte, ReaderFactory.OpenReader non invocato.");
                return;
            }
            try
            {
                ct.ThrowIfCancellationRequested();
                using (Stream stream = System.IO.File.OpenRead(filePath))
                {
                    // Usiamo ReaderFactory per massima compatibilità
                    using (var reader = ReaderFactory.OpenReader(stream))
                    {
                        int fileCount = 0;
                        long totalUncompressedSize = 0;
                        bool hasEncryption = false;

                        // Entries are walked in sequence without extracting their contents.
                        while (reader.MoveToNextEntry())
                        {
                            ct.ThrowIfCancellationRequested();
                            if (!reader.Entry.IsDirectory)
                            {
                                fileCount++;
                                // Sizes are summed as long, so totals above 2 GB do not overflow.
                                totalUncompressedSize += reader.Entry.Size;
                                if (reader.Entry.IsEncrypted)
                                {
                                    hasEncryption = true;
                                }
                            }
                            // SharpCompress legge lo stream, associando però gli attributi sequenziali. Skip veloce.
                        }

                        // An archive holding only directories records no archive keys.
                        if (fileCount > 0)
                        {
                            result.ExtendedMetadata["ArchiveFileCount"] = fileCount;
                            result.ExtendedMetadata["TotalUncompressedSize"] = totalUncompressedSize;
                            result.ExtendedMetadata["IsPasswordProtected"] = hasEncryption;
                            // Aggiungiamo il tipo di archivio rilevato (Zip, Rar, GZip, etc.)
                            result.ExtendedMetadata["ArchiveFormat"] = reader.GetType().Name.Replace("Reader", "");
                        }
                    }
                }
            }
            catch (System.OperationCanceledException) { throw; }
            catch (System.Exception ex)
            {
                // Archive failures are only logged. No ExtractionError entry is written for them.
                Tracer.Log(LogLevel.Error, LogCategory.Service, _logContext, $"ExtractOthersMetadata (archivio) Error: {ex.Message}");
            }
        }

        private void ExtractTextMetadata(string filePath, FileMetadata result, CancellationToken ct)
        {
            try
            {
                // An empty file leaves lineCount at 0 and the encoding as "Unknown".
                int lineCount = 0;
                string encodingName = "Unknown";

                using (var reader = new StreamReader(filePath, Encoding.Default, true)) // DetectEncodingFromByteOrderMarks = true
                {
                    while (reader.ReadLine() != null)
                    {
                        ct.ThrowIfCancellationRequested();
                        lineCount++;
                        // CurrentEncoding reflects BOM detection only after the first read, so it
                        // is captured on the first line.
                        if (lineCount == 1) encodingName = reader.CurrentEncoding.EncodingName;
                    }
                }

                result.ExtendedMetadata["Encoding"] = encodingName;
                result.ExtendedMetadata["LineCount"] = lineCount;

                // Controllo rapido se CSV (verifica estensione e prova parsing light)
                if (Path.GetExtension(filePath).ToLower() == ".csv")
                {
                    // Leggiamo solo la prima riga per intuire il separatore
                    string firstLine = System.IO.File.ReadLines(filePath).FirstOrDefault() ?? "";
                    // The file is opened a second time here. An empty first line writes no
                    // ColumnCount.
                    if (!string.IsNullOrEmpty(firstLine))
                    {
                        // È un CSV molto semplificato, contiamo virgole o punto e virgola
                        int columns = firstLine.Split([',', ';', '\t']).Length;
                        // Quoted separators are counted too. For example, "a;b,c" gives 3.
                        result.ExtendedMetadata["ColumnCount"] = columns;
                    }
                }
            }
            catch (System.OperationCanceledException) { throw; }
            catch (System.Exception ex)
            {
                Tracer.Log(LogLevel.Error, LogCategory.Service, _logContext, $"ExtractTextMetadata Error: {ex.Message}");
                result.ExtendedMetadata["TextAnalysisError"] = ex.Message;
            }
        }


        // ----------------------------------------------------------------------
        // HELPER GENERICI
        // ----------------------------------------------------------------------

        // Verifica presenza Manifest C2PA (Provenance/Firma Digitale)
        // Metodo ottimizzato senza eccezioni per gestire checkbox AI e Firma
        private void CheckC2PAProvenance(IEnumerable<MetadataExtractor.Directory> directories, FileMetadata result)
        {
            try
            {
                // Only the first XMP directory is inspected.
                var xmpDir = directories.OfType<XmpDirectory>().FirstOrDefault();
                if (xmpDir?.XmpMeta != null)
                {
                    // The marker search below is case-sensitive and works on the serialized XMP
                    // text.
                    string xmpContent = xmpDir.XmpMeta.ToString() ?? "";

                    // Indicatori C2PA e Standard
                    bool hasC2PA = xmpContent.Contains("c2pa") || xmpContent.Contains("dcterms:provenance");
                    bool isAIGenerated = xmpContent.Contains("aiGenerated") || xmpContent.Contains("algorithmicInterpretation");

                    // The AI flag is written only when a C2PA marker is found. An AI marker alone
                    // adds nothing.
                    if (hasC2PA)
                    {
                        result.ExtendedMetadata["C2PA_Status"] = "Manifest Detected";

                        // Sfruttiamo la nuova proprietà per lo spunta "Firma Digitale" nell'UI
                        result.ExtendedMetadata["Has_Digital_Signature"] = true;

                        if (isAIGenerated)
                        {
                            result.ExtendedMetadata["Content_Source"] = "AI Generated / Synthetic";
                        }
                        else
                        {
                            result.ExtendedMetadata["Content_Source"] = "Digital Capture";
                        }
                    }
                }
            }
            catch
            {
                // Fallback silenzioso se il manifest è corrotto o non leggibile
            }
        }

        private void AddSanitizedProperty(Dictionary<string, object> metadata, string key, string? value)
        {
            // Null, empty and whitespace-only values are dropped.
            if (string.IsNullOrWhiteSpace(value)) return; // Non serve salvare stringhe vuote

            // Filtro Chiavi "Sporche" (Array binari, offset, padding)
            if (new[] { "Offset", "ByteCount", "Padding", "Unknown", "DataArray", "Strip" }.Any(badWord => key.Contains(badWord, System.StringComparison.OrdinalIgnoreCase))) return;

            // Sanificazione Valori
            if (value.Length > 300)
            {
                // Tentativo di rilevare un array di numeri mascherato da stringa lunga
                int commaCount = value.Count(c => c == ' ' || c == ',');
                // Separators here are spaces and commas. Over ten of them, with only numeric
                // characters, marks the value as a number array.
                if (commaCount > 10 && value.All(c => char.IsDigit(c) || c == ' ' || c == ',' || c == '.' || c == '-'))
                {
                    // È un array dati, salviamo solo l'indicatore
                    metadata[key] = $"[Complex Data: {commaCount} values]";
                    return;
                }
                // Troncamento preventivo (serializzatore farà il grosso del lavoro, ma è bene prevenire)
                metadata[key] = value.Substring(0, 297) + "...";
            }
            else
            {
                // Short values never replace an existing key. The long-value branches above assign
                // through the indexer and do.
                if (!metadata.ContainsKey(key)) metadata.Add(key, value);
            }
        }

        public FileMetadata ParseMetadata(string jsonMetadata)
        {
            // Callers always get a non-null ExtendedMetadata, even for empty input.
            if (string.IsNullOrWhiteSpace(jsonMetadata))
                return new FileMetadata { ExtendedMetadata = new Dictionary<string, object>() };

            try
            {
                var options = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString
                };
                // Deserializzazione pulita in un unico passaggio
                var metadata = JsonSerializer.Deserialize<FileMetadata>(jsonMetadata, options);

                // JSON that omits ExtendedMetadata still yields an empty dictionary, not null.
                if (metadata != null && metadata.ExtendedMetadata == null)
                {
                    metadata.ExtendedMetadata = new Dictionary<string, object>();
                }

                // Deserialize returns null for the JSON literal null, which is replaced by an
                // empty object here.
                return metadata ?? new FileMetadata { ExtendedMetadata = new Dictionary<string, object>() };
            }
            catch (System.Exception ex)
            {
                // Malformed JSON is logged and turned into an empty object rather than thrown.
                Tracer.Log(LogLevel.Error, LogCategory.Service, "Metadata", $"Errore durante il parsing del JSON: {ex.Message}");
                // Restituiamo un oggetto vuoto per non far crashare l'applicazione
                return new FileMetadata { ExtendedMetadata = new Dictionary<string, object>() };
            }
        }
    }
}
