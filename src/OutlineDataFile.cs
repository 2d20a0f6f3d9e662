using OutlineProcess = ZALRAZO.Unity.Serialization.BaseFile;
