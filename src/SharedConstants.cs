/*
 * File names for a plain config and its binarized form.
 */
namespace Utils {
    public class SharedConstants {
        public static readonly string PboConfigFilename = @"config.cpp";
        public static readonly string PboBinarizedConfigFilename = @"config.bin";
    }
}
