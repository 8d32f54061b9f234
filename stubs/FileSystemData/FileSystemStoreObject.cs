// Stand-in for the FileSystemData attachment library (FileSystemData.BusinessObjects): not served by any registry here.
using System;
using System.ComponentModel;
using System.IO;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;

namespace FileSystemData.BusinessObjects {
    // The content lives in a file: Folder\FileName, or FileData\<Oid>-FileName beside the program without a folder.
    [DefaultProperty(nameof(FileName))]
    public class FileSystemStoreObject : BaseObject, IEmptyCheckable {
        static readonly string defaultLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileData");
        string fileName, folder; int size; byte[] pending;
        public FileSystemStoreObject(Session session) : base(session) { }
        [Size(260)] public string FileName { get { return fileName; } set { SetPropertyValue(nameof(FileName), ref fileName, value); } }
        public int Size { get { return size; } set { SetPropertyValue(nameof(Size), ref size, value); } }
        [NonPersistent]
        public string Folder {
            get { return folder; }
            set {
                string old = RealFileName;
                folder = value;
                if (pending != null || old == null || old == RealFileName || !File.Exists(old)) return;
                pending = File.ReadAllBytes(old);
                OnChanged(nameof(Folder));
            }
        }
        string RealFileName => string.IsNullOrEmpty(FileName) ? null
            : string.IsNullOrEmpty(Folder) ? Path.Combine(defaultLocation, Oid + "-" + FileName) : Path.Combine(Folder, FileName);
        public bool IsEmpty => string.IsNullOrEmpty(FileName);
        public void LoadFromStream(string fileName, Stream stream) {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            FileName = fileName;
            pending = buffer.ToArray();
            Size = pending.Length;
        }
        protected override void OnSaving() {
            base.OnSaving();
            string path = RealFileName;
            if (IsDeleted) { if (path != null && File.Exists(path)) File.Delete(path); return; }
            if (pending == null || path == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, pending);
            pending = null;
        }
        public override string ToString() => FileName;
    }
}
